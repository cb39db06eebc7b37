using System;
using System.Threading.Tasks;
using CALTANOR.Entities;


namespace CALTANOR.Interfaces
{
    public interface ITokenRepository
    {
        Token GetByTokenId(Guid id);
        Task<Token> GetByTokenIdAsync(Guid id);

        Token GetLastActivateToken();
        Task<Token> GetLastActivateTokenAsync();

        void SaveToken(Token token);
        /// <summary>
        /// Unlike its siblings, this returns void rather than a Task, so callers cannot await it or
        /// see its exceptions.
        /// </summary>
        void SaveTokenAsync(Token token);
    }
}
