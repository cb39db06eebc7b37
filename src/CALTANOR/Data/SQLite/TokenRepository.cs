/*
 * Keeps the activation token in SQLite through an Entity Framework context that the repository
 * inherits. Saving a token with an empty Id clears all stored tokens and commits first, then
 * inserts the new one with a fresh Id and a local ActivateDate. Afterwards the first-row readers
 * return that token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALTANOR.Entities;
using CALTANOR.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace CALTANOR.Data.SQLite
{
    public class TokenRepository : CALTANORContext, ITokenRepository
    {
        public TokenRepository(string databasePath) : base(databasePath)
        {
            Create(databasePath).Dispose();
        }

        /// <summary>
        /// Single throws when no token, or more than one, has this Id, rather than returning null.
        /// </summary>
        public Token GetByTokenId(Guid id)
        {
            return Tokens.Single(x => x.Id == id);
        }

        public async Task<Token> GetByTokenIdAsync(Guid id)
        {
            return await Tokens.SingleAsync(x => x.Id == id);
        }

        public Token GetLastActivateToken()
        {
            return Tokens.FirstOrDefault();
        }

        public async Task<Token> GetLastActivateTokenAsync()
        {
            var @return = await Tokens.FirstOrDefaultAsync();

            return @return;
        }

        public void SaveToken(Token token)
        {
            // A non-empty Id skips the insert and only commits whatever this context already
            // tracks.
            if (token.Id == Guid.Empty)
            {
                if (Tokens.Count() > 0)
                {
                    var deleteList = Tokens.ToList();
                    Tokens.RemoveRange(deleteList);
                    SaveChanges();
                }

                token.Id = Guid.NewGuid();
                token.ActivateDate = DateTime.Now;
                Tokens.Add(token);
            }

            SaveChanges();
        }

        /// <summary>
        /// Follows the same steps as SaveToken with awaited commits, though the count and list of
        /// old tokens are still read synchronously.
        /// </summary>
        public async Task SaveTokenAsync(Token token) 
        {
            if (token.Id == Guid.Empty)
            {
                if (Tokens.Count() > 0)
                {
                    var deleteList = Tokens.ToList();
                    Tokens.RemoveRange(deleteList);
                    await SaveChangesAsync();
                }

                token.Id = Guid.NewGuid();
                token.ActivateDate = DateTime.Now;
                await Tokens.AddAsync(token);
            }

            await SaveChangesAsync();
        }
    }
}
