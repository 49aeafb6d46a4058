/*
 * Holds the configuration and static state shared by every REST helper that derives from it: base
 * URLs read from app settings, two lazily created HttpClient instances, the ObjectTypes lookup
 * list and a UserID. All of it is static, so every instance and derived class sees, and can
 * replace, the same clients and values. Each client is created on first use under one lock with a
 * double null check.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.BL;

namespace TordeLio.OBTARO.RestAPI
{
    public class BaseHttpClient
    {
        /// <summary>
        /// Read when the type is first initialized. If the setting is missing or is not an absolute
        /// URI, new Uri throws on the first access to Instance.
        /// </summary>
        private static string baseURL = ConfigurationManager.AppSettings["RestAPIBaseURL"];
        private static readonly string _commonUserCheckBaseURL = ConfigurationManager.AppSettings["CommonUserAPIBaseURL"];

        public static string VirtualRestPath = ConfigurationManager.AppSettings["VirtualRestPath"];

        private static readonly object clientLock = new object();

        public static OBTAROApiResult<IEnumerable<ObjectType>> ObjectTypes { get; set; }
        public static HttpClient HttpClientInstance { get; set; }
        public static HttpClient CommonUserCheckHttpClientInstance { get; set; }
        private static int _userID;

        public static int UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        /// <summary>
        /// Function to get client instance
        /// </summary>
        public static HttpClient Instance
        {
            get
            {
                if (HttpClientInstance == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from creating two clients. One lock object serves both client properties.
                    lock (clientLock)
                    {
                        if (HttpClientInstance == null)
                        {
                            HttpClientInstance = new HttpClient();
                            HttpClientInstance.BaseAddress = new Uri(baseURL);
                            // The 30-minute timeout applies to every request made through this
                            // shared client.
                            HttpClientInstance.Timeout = TimeSpan.FromMinutes(30);
                        }
                    }
                }

                return HttpClientInstance;
            }
        }

        /// <summary>
        /// Function to get client instance
        /// </summary>
        public static HttpClient CommonUserCheckInstance
        {
            get
            {
                if (CommonUserCheckHttpClientInstance == null)
                {
                    lock (clientLock)
                    {
                        if (CommonUserCheckHttpClientInstance == null)
                        {
                            CommonUserCheckHttpClientInstance = new HttpClient()
                            {
                                BaseAddress = new Uri(_commonUserCheckBaseURL),
                                Timeout = TimeSpan.FromMinutes(30)
                            };
                        }
                    }
                }

                return CommonUserCheckHttpClientInstance;
            }
        }

        /// <summary>
        /// Matches the name case-insensitively by upper-casing both sides, so "stop" finds "Stop".
        /// ObjectTypes must be set before the call, and SingleOrDefault throws if more than one
        /// name matches.
        /// </summary>
        public static long? GetObjectType(string objectType)
        {
            var type = ObjectTypes.Result.SingleOrDefault(x => x.Name.ToUpper().Equals(objectType.ToUpperInvariant()));
            if (type != null)
                return type.ObjectTypeID;

            return 1; // Default Object Type
        }
    }
}
