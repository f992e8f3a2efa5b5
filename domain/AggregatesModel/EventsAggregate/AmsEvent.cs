/*
 * Holds one stored access event row: its key, row version and generated guid, the source's ids,
 * type, times, text and payload, and copies of the ids and names of the user, workstation, device,
 * person, credential and area involved. The database fills several columns on insert, and those
 * values are read back after a save. Through the Entity base it can carry domain events, which are
 * published when the unit of work saves it.
 */
using Ixdalin.Events.Domain.Common;
using System;
using System.Collections.Generic;

namespace Ixdalin.Events.Domain.AggregatesModel.EventsAggregate
{
    /// <summary>
    /// One access-management event as stored in event.events.
    /// </summary>
    public class AmsEvent : Entity
    {
        public long Id { get; set; }

        /// <summary>
        /// Filled by the database and read back as 8 bytes; a delete must pass the current value,
        /// and an update to the row makes older copies stale.
        /// </summary>
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// Left unset by callers; the database generates a distinct non-empty value for each row.
        /// </summary>
        public Guid EventGuid { get; set; }

        /// <summary>
        /// When left null, the stored row gets "ACE".
        /// </summary>
        public string DomainId { get; set; }

        /// <summary>
        /// Must be unique across stored rows, whatever the DomainId; a second row with the same
        /// value fails on save.
        /// </summary>
        public string ExternId { get; set; }

        public string EventTypeId { get; set; }

        public DateTimeOffset CreationTime { get; set; }

        public DateTimeOffset InsertTime { get; set; }

        public string Text { get; set; }

        public string Payload { get; set; }

        public string UserName { get; set; }

        public string WorkstationName { get; set; }

        public string DeviceId { get; set; }

        public string DeviceName { get; set; }

        public string DeviceClientId { get; set; }

        public string PersonId { get; set; }

        public string PersonLastName { get; set; }

        public string PersonFirstName { get; set; }

        public string PersonNo { get; set; }

        public string PersonClientId { get; set; }

        public string CredentialId { get; set; }

        public string CredentialNo { get; set; }

        public string CredentialClientId { get; set; }

        public string AreaId { get; set; }

        public string AreaName { get; set; }

        public string AreaClientId { get; set; }

        /// <summary>
        /// Held in memory only; the mapping ignores it.
        /// </summary>
        public IDictionary<string, string> Properties { get; set; }
    }
}
