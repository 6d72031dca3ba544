using System.Runtime.Serialization;

namespace efcCore.Commands
{
    /// <summary>
    /// The detail of a fault that the server hands to its callers.
    /// </summary>
    [DataContract]
    public class AldenoServerError
    {
        public enum ErrorCode
        {
            InternalServerError
        }

        public AldenoServerError(ErrorCode code)
        {
            Code = code;
        }

        [DataMember]
        public ErrorCode Code { get; set; }
    }
}
