using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
   /// <summary>
   /// Error body returned by the server; its keys are snake_case.
   /// </summary>
   public class UtopiaException
   {
      /// <summary>
      /// Gets or sets the exception type that was thrown in Server
      /// </summary>
      [JsonProperty("error_type")]
      public ExceptionTypeEnum ExceptionType { get; set; }

      /// <summary>
      /// Gets or sets the exception identifier
      /// </summary>
      [JsonProperty("error_id")]
      public int ExceptionIdentifier { get; set; }
     
      /// <summary>
      /// Gets or sets the message that was thrown with the exception in server
      /// </summary>
      [JsonProperty("error_message")]
      public string Message { get; set; }
   }
   
   /// <summary>
   /// Authorization error body; it uses a capitalized "Message" key, unlike the other error shapes.
   /// </summary>
   public class UtopiaAutorizationException
   {
   
      /// <summary>
      /// Gets or sets the message that was thrown with the exception in server
      /// </summary>
      [JsonProperty("Message")]
      public string Message { get; set; }
   }

   /// <summary>
   /// Login error body carrying only the error string.
   /// </summary>
   public class UtopiaLoginException
   {
      /// <summary>
      /// Gets or sets the exception identifier
      /// </summary>
      [JsonProperty("error")]
      public string Error { get; set; }
   }
}
