using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    /// <summary>
    /// Ties a trigger to a node together with how the trigger is inherited.
    /// </summary>
    public class NodeTrigger
    {
        /// <summary>
        /// Gets the node identifier.
        /// </summary>
        [JsonProperty("nodeId")]
        public long NodeId { get; set; }
        
        /// <summary>
        /// Gets the trigger.
        /// </summary>
        [JsonProperty("trigger", ItemTypeNameHandling = TypeNameHandling.Objects)]
        public Trigger Trigger { get; set; }

        /// <summary>
        /// Gets the inheritance behavior.
        /// </summary>
        [JsonProperty("inheritanceBehavior")]
        public InheritanceEnum InheritanceBehavior { get; set; }
    }

    /// <summary>
    /// Deserializing any Trigger goes through TriggerConverter, which returns TimeTrigger or
    /// EventTrigger based on triggerType.
    /// </summary>
    [JsonConverter(typeof(Trigger.TriggerConverter))]
    public class Trigger
    {
        /// <summary>
        /// Gets the trigger id.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets the trigger type.
        /// </summary>
        [JsonProperty("triggerType")]
        public TriggerTypeEnum TriggerType { get; set; }

        /// <summary>
        /// Gets the trigger action type.
        /// </summary>
        [JsonProperty("actionType")]
        public TriggerActionEnum ActionType { get; set; }

        /// <summary>
        /// Gets the date created.
        /// </summary>
        [JsonProperty("dateApplied")]
        public DateTime DateApplied { get; set; }

        /// <summary>
        /// Gets the date applied to a node.
        /// </summary>
        [JsonProperty("dateAppliedToNode")]
        public DateTime DateAppliedToNode { get; set; }

        /// <summary>
        /// Gets the trigger information.
        /// </summary>
        [JsonProperty("triggerInfoes")]
        public List<TriggerInfo> TriggerInfoes { get; set; }

        /// <summary>
        /// Gets the the trigger node to take action on.
        /// </summary>
        [JsonProperty("triggerActionNode")]
        public Node TriggerActionNode { get; set; }

        /// <summary>
        /// Gets if the trigger is locked.
        /// </summary>
        [JsonProperty("isLocked")]
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets the protection level.
        /// </summary>
        [JsonProperty("protectionLevel")]
        public ProtectionLevelEnum ProtectionLevel { get; set; }

        /// <summary>
        /// Gets or sets the changeReasonID
        /// </summary>
        [JsonProperty("changeReasonID")]
        public int? ChangeReasonID { get; set; }

        /// <summary>
        /// Private, so it is reachable only through the JsonConverter attribute on Trigger.
        /// </summary>
        private class TriggerConverter : JsonCreationConverter<Trigger>
        {
            /// <summary>
            /// Creates the object.
            /// </summary>
            /// <param name="objectType">Type of the object.</param>
            /// <param name="jObject">The j object.</param>
            protected override Trigger Create(Type objectType, JObject jObject)
            {
                // Value<int> needs triggerType to be present and numeric in the JSON; a missing or
                // non-numeric value fails before a subclass is chosen.
                var triggerType = (TriggerTypeEnum)jObject.Value<int>("triggerType");
                switch (triggerType)
                {
                    case TriggerTypeEnum.Time:
                        return new TimeTrigger();
                    case TriggerTypeEnum.Event:
                        return new EventTrigger();
                    // Any trigger type not listed falls back to the base class, so subclass-only
                    // fields such as triggerEvents are dropped.
                    default:
                        return new Trigger();
                }
            }

        }
    }

    /// <summary>
    /// TimeTrigger declares its own IsLocked and ProtectionLevel, which keep their values in the
    /// base properties of the same JSON names, so a Trigger reference reads the same values.
    /// </summary>
    public class TimeTrigger : Trigger
    {
        /// <summary>
        /// Gets if the trigger is locked.
        /// </summary>
        [JsonProperty("isLocked")]
        public new bool IsLocked { get { return base.IsLocked; } set { base.IsLocked = value; } }

        /// <summary>
        /// Gets time to trigger.
        /// </summary>
        [JsonProperty("timeToTrigger")]
        public TimeSpan TimeToTrigger { get; set; }

        /// <summary>
        /// Gets the date the trigger is to expire.
        /// </summary>
        [JsonProperty("calculatedExpirationDate")]
        public DateTime CalculatedExpirationDate { get; set; }

        /// <summary>
        /// Gets the protection level.
        /// </summary>
        [JsonProperty("protectionLevel")]
        public new ProtectionLevelEnum ProtectionLevel { get { return base.ProtectionLevel; } set { base.ProtectionLevel = value; } }

        /// <summary>
        /// Gets the trigger events.
        /// </summary>
        [JsonProperty("triggerEvents")]
        public List<TriggerEvent> TriggerEvents { get; set; }
    }

    /// <summary>
    /// Event-driven trigger; adds only the list of events it reacts to.
    /// </summary>
    public class EventTrigger : Trigger
    {
        /// <summary>
        /// Gets the trigger events.
        /// </summary>
        [JsonProperty("triggerEvents")]
        public List<TriggerEvent> TriggerEvents { get; set; }
    }

    public class TriggerEvent
    {
        /// <summary>
        /// Gets the trigger event id.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets the specific action the event causes.
        /// </summary>
        [JsonProperty("triggerEventAction")]
        public SystemActionEnum TriggerEventAction { get; set; }
    }

    /// <summary>
    /// Result of expiring one trigger; ErrorMessage applies only when WasSuccessful is false.
    /// </summary>
    public class ExpireTriggerResult
    {
        /// <summary>
        ///     Id of the trigger
        /// </summary>
        [JsonProperty("triggerId")]
        public long TriggerId { get; set; }

        /// <summary>
        ///     Whether or not the result was successful
        /// </summary>
        [JsonProperty("wasSuccessful")]
        public bool WasSuccessful { get; set; }

        /// <summary>
        ///     Error message for the run if it was not successful
        /// </summary>
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A typed key/value detail for a trigger; InfoDisplayValue gives readable text when InfoValue
    /// holds something like an id.
    /// </summary>
    public class TriggerInfo
    {
        /// <summary>
        /// Gets the unique identifier for a particular trigger info.
        /// </summary>
        /// <value>The id.</value>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets the id of the associated trigger.
        /// </summary>
        [JsonProperty("triggerId")]
        public long TriggerId { get; set; }

        /// <summary>
        /// Gets the informational data addressing the type of trigger.
        /// </summary>
        [JsonProperty("infoType")]
        public TriggerInfoEnum InfoType { get; set; }

        /// <summary>
        /// Gets the informational value as a string.
        /// </summary>
        [JsonProperty("infoValue")]
        public string InfoValue { get; set; }

        /// <summary>
        /// The display value is the value of which to display to the user should the infoValue
        /// not make sense (such as userIds).
        /// </summary>
        [JsonProperty("infoDisplayValue")]
        public string InfoDisplayValue { get; set; }

    }
}
