/*
 * Plain team record with an id, a name and a display name.
 */
using System;

public class Teams
    {
        public long PK { get; set; }
        public Nullable<long> TeamID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; } 
    }
