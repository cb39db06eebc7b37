/*
 * Plain data holder linking an organization id to a name.
 */
namespace FentaZa.Core.Entities
{
    public class OrganizationWorkerKiosk
    {
        public long id { get; set; }
        public long OrganizationId { get; set; }
        public string Name { get; set; }
    }
}
