using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
   /// <summary>
   /// Names the template node to apply; Overwrite controls whether existing metadata is replaced.
   /// </summary>
   public class TemplateOperation
   {
      /// <summary>
      /// Gets or sets id for the template to apply to the node
      /// </summary>
     [JsonProperty("templateNodeID")]
      public long TemplateNodeID { get; set; }

      /// <summary>
      /// Gets or sets whether to overwrite existing metadata if they are set to false for template metadata set
      /// </summary>
      [JsonProperty("overwrite")]
      public bool Overwrite { get; set; }
   } 
}
