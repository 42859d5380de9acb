/*
 * Turns loosely typed dictionaries, such as those received from script, into metadata objects.
 * GetMetadataReplyV1.Cast walks the "metadataArray" entry and calls SingleMetadataV1.Cast on each
 * element. Any failure during conversion surfaces as an InvalidCastException carrying the inner
 * message. The private fields carry JsonProperty attributes, so Json.NET still writes and reads
 * them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Dazzle.AppMonitor.CLSync
{

    public class GetMetadataReplyV1
    {
        [JsonProperty("metadataArray")]
        private SingleMetadataV1[] metadataArray;

        /// <summary>
        /// Cast the given object to a GetMetadataReplyV1 object
        /// </summary>
        public static GetMetadataReplyV1 Cast(object val)
        {
            try
            {
                IDictionary<string, object> dict = val as IDictionary<string, object>;

                // Returns null rather than throwing when the input is not a string-keyed
                // dictionary or lacks metadataArray.
                if (dict == null ||    // no dict was passed        
                    !dict.ContainsKey("metadataArray"))   // dictionary does not contains the required key    
                {
                    return null;
                }

                GetMetadataReplyV1 metadataGACSResponse = new GetMetadataReplyV1();

                var metadataList = new List<SingleMetadataV1>();
                // A metadataArray value that is not an IEnumerable<object> throws here, and the
                // catch converts it. An element that is not a dictionary becomes a null entry in
                // the array instead of failing.
                foreach (object x in (IEnumerable<object>)dict["metadataArray"])
                {
                    metadataList.Add(SingleMetadataV1.Cast(x));
                }

                metadataGACSResponse.metadataArray = metadataList.ToArray();
                return metadataGACSResponse;
            }
            catch (Exception ex)
            {
                throw new InvalidCastException("Cannot cast to type: GetMetadataReplyV1 " + ex.Message);
            }
        }
    }

    public class SingleMetadataV1
    {
        [JsonProperty("created")]
        private long created;
        [JsonProperty("eTag")]
        private string eTag;
        [JsonProperty("lastModified")]
        private long lastModified;
        [JsonProperty("name")]
        private string name;
        [JsonProperty("type")]
        private int type;

        /// <summary>
        /// Cast the given object to a SingleMetadataV1 object
        /// </summary>
        public static SingleMetadataV1 Cast(object val)
        {
            try
            {
                IDictionary<string, object> dict = val as IDictionary<string, object>;

                // Each field is copied only when its key exists, so absent keys leave 0 or null. A
                // key present with a null value yields an empty string for text fields and 0 for
                // numeric ones, because that is what Convert returns for null.
                if (dict == null)    // no dict was passed        
                {
                    return null;
                }

                SingleMetadataV1 singleMetadata = new SingleMetadataV1();

                if (dict.ContainsKey("name"))
                {
                    singleMetadata.name = Convert.ToString(dict["name"]);
                }

                if (dict.ContainsKey("created"))
                {
                    // Convert.ToInt64 rounds a floating value to the nearest integer, ties to
                    // even, so 2.5 becomes 2. A non-numeric string throws and is rethrown as
                    // InvalidCastException.
                    singleMetadata.created = Convert.ToInt64(dict["created"]);
                }

                if (dict.ContainsKey("lastModified"))
                {
                    singleMetadata.lastModified = Convert.ToInt64(dict["lastModified"]);
                }

                if (dict.ContainsKey("eTag"))
                {
                    singleMetadata.eTag = Convert.ToString(dict["eTag"]);
                }
                if (dict.ContainsKey("type"))
                {
                    singleMetadata.type = Convert.ToInt32(dict["type"]);
                }

                return singleMetadata;
            }
            catch (Exception ex)
            {
                throw new InvalidCastException("Cannot cast to type : SingleMetadataV1 " + ex.Message);
            }
        }
    } 
}
