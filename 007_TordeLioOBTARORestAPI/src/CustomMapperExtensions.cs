using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Common.Utils;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Model.ModelExt;
using Stop = TordeLio.OBTARO.Model.ModelExt.Stop;
using StopObject = TordeLio.OBTARO.Model.ModelExt.StopObject;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common;
using DataEntities = TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.RestAPI.Interfaces;
using System.Dynamic;
using System.Collections;
using TordeLio.OBTARO.RestAPI.Automapper;
using DM = TordeLio.OBTARO.Model;
using System.Net.Http.Headers;

namespace TordeLio.OBTARO.RestAPI
{
    /// <summary>
    /// Static helpers that convert between IEnumerable&lt;T&gt; and List&lt;T&gt; so that mapped
    /// collections are never null.
    /// </summary>
    public class CustomMapperExtensions
    {
        /// <summary>
        /// Convert IEnumerable<T> to List<T>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static List<T> MapIEnumerableToList<T>(IEnumerable<T> source) where T : class
        {
            // A null source yields an empty list rather than null, so callers can enumerate the
            // result without checking.
            return source == null ? new List<T>() : source.ToList<T>();
        }

        /// <summary>
        /// Convert List<T> to IEnumerable<T>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static IEnumerable<T> MapListToIEnumerable<T>(List<T> source) where T : class
        {
            // A null source yields an empty list rather than null. A non-empty source is copied
            // into a new list, never returned as the same instance.
            return source != null && source.Count > 0 ? source.ToList() : new List<T>();
        }
    }
}
