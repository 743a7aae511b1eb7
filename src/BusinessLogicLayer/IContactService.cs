/*
 * Contract for contact operations: one asynchronous read of all contacts, plus synchronous get,
 * add, update and delete keyed by an int id or a ContactRespoonseModel.
 */
using velneTo.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace velneTo.BusinessLogicLayer
{
    public interface IContactService
    {
        public Task<List<ContactRespoonseModel>> GetAllContacts();
        public ContactRespoonseModel GetContactById(int id);
        public void AddContact(ContactRespoonseModel contact);
        public void UpdateContact(ContactRespoonseModel contact);
        public void DeleteContact(int id);
    }
}
