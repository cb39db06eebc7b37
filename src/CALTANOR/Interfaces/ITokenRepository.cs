/*
 * Token storage. Lookup by id, latest token and save each come in both blocking and async forms.
 */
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
        Task SaveTokenAsync(Token token);
    }
}
