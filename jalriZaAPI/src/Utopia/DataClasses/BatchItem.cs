/*
 * Wraps a payload of any type with a caller-supplied identifier for batch requests, and extends
 * that wrapper with an error message and ExceptionType for the reply. A response is built from the
 * request item by copying its payload and identifier, so each reply can be matched to the item
 * that produced it.
 */
using System;
using Newtonsoft.Json;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    public class BatchItem<T>
    {
        [JsonProperty("batchObject")]
        public T BatchObject { get; set; }

        [JsonProperty("clientIdentifier")]
        public String ClientIdentifier { get; set; }

        public BatchItem(T batchObj, String ident)
        {
            BatchObject = batchObj;
            ClientIdentifier = ident;
        } // Constructor

        public BatchItem()
        { } // Constructor
    } // Class

    public class BatchItemResponse<T> : BatchItem<T>
    {
        [JsonProperty("error")]
        public String Error { get; set; }

        [JsonProperty("exceptionType")]
        public ExceptionType ExceptionType { get; set; }

        public BatchItemResponse()
        { } // Constructor

        /// <summary>
        /// Copies a reference-type payload by reference, so the reply shares the caller's object; a
        /// null baseItem throws a NullReferenceException.
        /// </summary>
        public BatchItemResponse(BatchItem<T> baseItem)
        {
            this.BatchObject = baseItem.BatchObject;
            this.ClientIdentifier = baseItem.ClientIdentifier;

            ExceptionType = ExceptionType.None;
        } // Constructor

        public BatchItemResponse(BatchItem<T> baseItem, String msg, ExceptionType type)
        {
            this.BatchObject = baseItem.BatchObject;
            this.ClientIdentifier = baseItem.ClientIdentifier;

            this.Error = msg;
            this.ExceptionType = type;
        } // Constructor
    } // Class
} // Namespace
