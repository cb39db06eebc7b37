/*
 * Keeps the activated kiosk pin in SQLite, with the repository itself serving as the Entity
 * Framework context. Saving a new pin first deletes every stored pin and commits, then adds the
 * new one, so after such a save the table holds only that pin and the first-row readers return it.
 * The constructor also makes sure the database schema exists before any query.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALTANOR.Entities;
using CALTANOR.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace CALTANOR.Data.SQLite
{
    public class PinRepository : CALTANORContext, IPinRepository
    {
        public PinRepository(string databasePath) : base(databasePath)
        {
            Create(databasePath).Dispose();
            Database.EnsureCreated();
        }

        public Pin GetLastActivatePin()
        {
            return Pins.FirstOrDefault();
        }

        public bool IsKioskPin() 
        {
            var pin = Pins.FirstOrDefault();
            // Codes of up to 8 characters count as kiosk pins; longer ones, or no stored pin, do not.
            if (pin == null || pin.PinCode.Length > 8)
            {
                return false;
            }
            else 
            {
                return true;
            }
        }

        public async Task<Pin> GetLastActivatePinAsync()
        {
            var @return = await Pins.FirstOrDefaultAsync();

            return @return;
        }

        public void removePin()
        {
            var list = Pins.ToList();
            Pins.RemoveRange(list);
            SaveChanges();
        }

        public void SavePin(Pin pin)
        {
            // Only a pin with an empty Id is treated as new; any other pin just gets this
            // context's pending changes committed.
            if (pin.Id == Guid.Empty)
            {
                if (Pins.ToList().Count() > 0)
                {
                    var deleteList = Pins.ToList();
                    Pins.RemoveRange(deleteList);
                    SaveChanges();
                }

                // ActivateDate is stamped with local time at the moment of saving.
                pin.Id = Guid.NewGuid();
                pin.ActivateDate = DateTime.Now;
                Pins.Add(pin);
            }

            SaveChanges();
        }

        public async Task SavePinAsync(Pin pin)
        {
            if (pin.Id == Guid.Empty)
            {
                if (Pins.ToListAsync().Result.Count() > 0)
                {
                    var deleteList = Pins.ToList();
                    Pins.RemoveRange(deleteList);
                    await SaveChangesAsync();
                }

                pin.Id = Guid.NewGuid();
                pin.ActivateDate = DateTime.Now;
                Pins.Add(pin);
            }

            await SaveChangesAsync();
        }
    }
}
