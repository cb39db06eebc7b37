/*
 * Contract for entities that carry a settable Synchronized flag.
 */
namespace CALTANOR.Entities.Interfaces
{
    public interface IEntityBase { bool Synchronized { get; set; } }
}
