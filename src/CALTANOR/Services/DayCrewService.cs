/*
 * Opens token, vendor foreman, crew member and day crew repositories on a single database path.
 * Three of them are exposed as read-only properties for direct queries. GetByVendorForemanId
 * passes its id to the day crew repository and returns that result unchanged.
 */
using System;
using System.Collections.Generic;
using CALTANOR.Data.SQLite;
using CALTANOR.Entities;
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Interfaces;
using CALTANOR.Interfaces.Repositories;
using CALTANOR.Interfaces.Services;

namespace CALTANOR.Services
{
    public class DayCrewService : IDayCrewService
    {        
        private ITokenRepository _tokenRepository;
        private IVendorForemanRepository _vendorForemanRepository;
        private ICrewMemberRepository _crewMemberRepository;
        private IDayCrewRepository _dayCrewRepository;

        public IVendorForemanRepository VendorForemanRepository { get { return _vendorForemanRepository; } }
        public ICrewMemberRepository CrewMemberRepository { get { return _crewMemberRepository; } }
        public IDayCrewRepository DayCrewRepository { get { return _dayCrewRepository; } }


        /// <summary>
        /// Every repository receives the same databasePath, and none is replaced later.
        /// </summary>
        public DayCrewService(string databasePath)
        {
            _tokenRepository = new TokenRepository(databasePath);
            _vendorForemanRepository = new VendorForemanRepository(databasePath);
            _crewMemberRepository = new CrewMemberRepository(databasePath);
            _dayCrewRepository = new DayCrewRepository(databasePath);
        }

        public IEnumerable<DayCrew> GetByVendorForemanId(Guid vendorForemanId)
        {
            return _dayCrewRepository.GetByVendorForemanId(vendorForemanId);
        }
    }
}
