/*
 * Maps the ClientRequest records that RequestManager writes for handled command ids to the
 * "requests" table in the default schema. They are keyed by their Guid Id, and both Name and Time
 * are required.
 */
using Ixdalin.Events.Infrastructure.Idempotency;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Ixdalin.Events.Infrastructure.EntityConfigurations
{
    public class ClientRequestEntityTypeConfiguration : IEntityTypeConfiguration<ClientRequest>
    {
        public void Configure(EntityTypeBuilder<ClientRequest> requestConfiguration)
        {
            requestConfiguration.ToTable("requests", EventsContext.DefaultSchema);

            //Set key for entity
            requestConfiguration.HasKey(clientRequest => clientRequest.Id);

            // No length is set, so the snapshot shows nvarchar(max).
            requestConfiguration.Property(clientRequest => clientRequest.Name)
                .IsRequired();

            requestConfiguration.Property(clientRequest => clientRequest.Time)
                .IsRequired();
        }
    }
}
