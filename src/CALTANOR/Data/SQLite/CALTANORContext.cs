/*
 * Defines the EF Core SQLite model shared by the repositories, which derive from this context
 * rather than wrapping it. Create builds a context and applies migrations; if migrating throws, it
 * deletes the database and migrates again from scratch, discarding all stored data. The connection
 * string is built from the path given to the constructor.
 */
using CALTANOR.Entities;
using Microsoft.EntityFrameworkCore;
using FentaZa.Core.Entities;
using System;

namespace CALTANOR.Data.SQLite
{
    public class CALTANORContext : DbContext
    {
        #region Tables

        public DbSet<User> Users { get; set; }

        public DbSet<Pin> Pins { get; set; }

        public DbSet<Token> Tokens { get; set; }

        public DbSet<Activity> Activities { get; set; }

        public DbSet<AppSetting> Settings { get; set; }

        public DbSet<CrewMember> CrewMembers { get; set; }

        public DbSet<DayCrew> DayCrews { get; set; }

        public DbSet<VendorForeman> VendorForemans { get; set; }

        public DbSet<Log> Logs { get; set; }

        public DbSet<ActivityKiosk> ActivitiesKiosk { get; set; }

        public DbSet<UserKiosk> UserKiosk { get; set; }

        #endregion

        /// <summary>
        /// A failure in the second Migrate is not caught and reaches the caller.
        /// </summary>
        public static CALTANORContext Create(string databasePath)
        {
            var context = new CALTANORContext(databasePath);
            try
            {
                context.Database.Migrate();
            }
            catch (Exception)
            {
                context.Database.EnsureDeleted();
                context.Database.Migrate();
            }

            return context;
        }

        #region Properties

        protected string DatabasePath { get; set; }

        #endregion


        #region Constructors
        /// <summary>
        /// Protected, so instances come from Create or a subclass; subclasses pass the path through
        /// without migrating.
        /// </summary>
        protected CALTANORContext(string databasePath)
        {
            DatabasePath = databasePath;
        }

        #endregion

        #region DbContext

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Filename={DatabasePath}");
        }


        #endregion

        #region DbContext


        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Only Pin is configured here; the other tables rely on EF Core conventions, such as a
            // property named Id as key.
            modelBuilder.Entity<Pin>(entity =>
            {
                // Primary Key
                entity.HasKey(x => x.Id);

                //Properties
                entity.Property(x => x.Id).IsRequired();
            });

            base.OnModelCreating(modelBuilder);
        }

        #endregion
    }
}
