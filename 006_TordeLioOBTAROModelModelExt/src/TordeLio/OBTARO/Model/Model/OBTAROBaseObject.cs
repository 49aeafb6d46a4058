/*
 * Shared fields: an integer id, decimal latitude and longitude, and an Action held as free text.
 */
using System;


namespace TordeLio.OBTARO.Model.Model
{
    public class OBTAROBaseObject
    {
        public int id { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public string Action { get; set; }       
    }  
}
