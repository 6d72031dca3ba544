/*
 * Describes one queued email: recipient role, optional account and email setting, batch flag,
 * EmailEnum type, content, host domain and an error message. Both constructors stamp DateQueued
 * with the current UTC time and set TryCountRemaining from TryCount, so every new item starts with
 * 3 attempts.
 */
using System;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    public class EmailQueueItem
    {
        /// <summary>
        /// Every property except DateQueued and TryCountRemaining keeps its default, such as a null
        /// AccountId and a RecipientRoleID of 0.
        /// </summary>
        public EmailQueueItem()
        {
            DateQueued = DateTime.UtcNow;
            TryCountRemaining = TryCount;
        } // Constructor

        public EmailQueueItem(Int32? actId, Int32 recipRoleId, Boolean isBatch, EmailEnum type, String contents, Int32? emailSettingId, String hostDomain)
        {
            AccountId = actId;
            RecipientRoleID = recipRoleId;
            IsBatch = isBatch;
            EmailType = type;
            Content = contents;
            EmailSettingId = emailSettingId;
            DateQueued = DateTime.UtcNow;
            TryCountRemaining = TryCount;
            HostDomain = hostDomain;
        } // Constructor

        public Int64 Id { get; set; }

        public Int32? AccountId { get; set; }

        public Int32 RecipientRoleID { get; set; }

        public Int32? EmailSettingId { get; set; }

        public DateTime DateQueued { get; set; }

        public Boolean IsBatch { get; set; }

        public EmailEnum EmailType { get; set; }

        public String Content { get; set; }

        public Int32 TryCountRemaining { get; set; }

        public String ErrorMessage { get; set; }

        public String HostDomain { get; set; }

        private const Int32 TryCount = 3;
    } // Class
} // Namespace
