/*
 * Crew member storage. Query all, by id or by vendor foreman id, and save or remove either one
 * item or a batch.
 */
using CALTANOR.Entities;
using CALTANOR.Interfaces.Services;
using System;
using System.Collections.Generic;


namespace CALTANOR.Interfaces.Repositories
{
    public interface ICrewMemberRepository
    {
        IEnumerable<CrewMember> GetAll();
        CrewMember GetById(Guid id);
        IEnumerable<CrewMember> GetByVendorForemanId(Guid vendorForemanId);
        
        void SaveCrewMember(CrewMember crewMember);
        void SaveCrewMemberList(IEnumerable<CrewMember> crewMemberList);
        
        void RemoveCrewMember(CrewMember crewMember);
        void RemoveCrewMemberList(IEnumerable<CrewMember> crewMemberList);
    }
}
