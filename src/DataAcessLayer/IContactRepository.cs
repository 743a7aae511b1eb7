/*
 * Defines contact storage operations; only the full listing is asynchronous, while lookup, add,
 * update and delete by id are synchronous.
 */
using velneTo.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace velneTo.DataAcessLayer
{
    public interface IContactRepository
    {
        Task<List<ContactRespoonseModel>> GetAllContacts();
        ContactRespoonseModel GetContactById(int id);
        void AddContact(ContactRespoonseModel contact);
        void UpdateContact(ContactRespoonseModel contact);
        void DeleteContact(int id);
    }
}
