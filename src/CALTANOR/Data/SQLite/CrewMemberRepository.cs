/*
 * Stores and reads crew members in SQLite through an Entity Framework context that the repository
 * itself derives from, so each instance is its own unit of work. Reads return materialized lists
 * or single rows. Every save or remove commits at once with SaveChanges, and the list variants
 * simply loop over the single-item methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALTANOR.Entities;
using CALTANOR.Interfaces.Repositories;

namespace CALTANOR.Data.SQLite
{
    public class CrewMemberRepository : CALTANORContext, ICrewMemberRepository
    {
        public CrewMemberRepository(string databasePath) : base(databasePath)
        {
            Create(databasePath).Dispose();
        }

        public IEnumerable<CrewMember> GetAll()
        {
            return Set<CrewMember>().ToList();
        }

        /// <summary>
        /// Returns null when no crew member has this Id.
        /// </summary>
        public CrewMember GetById(Guid id)
        {
            return CrewMembers.FirstOrDefault(x => x.Id.Equals(id));
        }

        public IEnumerable<CrewMember> GetByVendorForemanId(Guid vendorForemanId)
        {
            return CrewMembers.Where(x => x.VendorForemanId.Equals(vendorForemanId)).ToList();
        }

        public void RemoveCrewMember(CrewMember crewMember)
        {
            CrewMembers.Remove(crewMember);
            SaveChanges();
        }

        /// <summary>
        /// Each removal commits separately, so if one fails partway the earlier ones stay deleted.
        /// </summary>
        public void RemoveCrewMemberList(IEnumerable<CrewMember> crewMemberList)
        {
            foreach (var crewMember in crewMemberList)
            {
                RemoveCrewMember(crewMember);
            }
        }

        /// <summary>
        /// An unknown Id inserts the object, keeping a caller-supplied Id and drawing a new one
        /// only for Guid.Empty. A known Id copies just Name and VendorForemanId onto the stored row
        /// and leaves CreatedOn as first set.
        /// </summary>
        public void SaveCrewMember(CrewMember crewMember)
        {
            var crewMemberDb = CrewMembers.FirstOrDefault(c => c.Id.Equals(crewMember.Id));

            if (crewMemberDb == null)
            {
                crewMember.Id = crewMember.Id == Guid.Empty ? Guid.NewGuid() : crewMember.Id;
                crewMember.CreatedOn = DateTime.Now;
                CrewMembers.Add(crewMember);
            }
            else
            {
                crewMemberDb.Name = crewMember.Name;
                crewMemberDb.VendorForemanId = crewMember.VendorForemanId;
            }

            SaveChanges();
        }

        public void SaveCrewMemberList(IEnumerable<CrewMember> crewMemberList)
        {
            foreach (var crewMember in crewMemberList)
            {
                SaveCrewMember(crewMember);
            }
        }
    }
}
