/*
 * A reading on a user-defined entity. It ties a UUID and row key to a reading entity, its view,
 * and the object type and object the reading is taken against. All keys are nullable.
 */
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class CustomReading:ReadingType
    {
        public Nullable<long> ID { get; set; }
        public string UUID { get; set; }
        
        public Nullable<long> ReadingEntityID { get; set; }
        public Nullable<long> ReadingEntityViewID { get; set; }
        public Nullable<long> ObjectTypeID { get; set; }
        public Nullable<long> ObjectID { get; set; }
       
    }
}
