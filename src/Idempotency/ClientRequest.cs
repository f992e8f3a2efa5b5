/*
 * Persisted record of one handled command: its id, command type name and UTC time.
 */
using System;

namespace Ixdalin.Events.Infrastructure.Idempotency
{
    public class ClientRequest
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTime Time { get; set; }
    }
}
