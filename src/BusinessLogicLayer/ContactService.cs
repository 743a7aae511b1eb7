/*
 * Business-layer implementation of IContactService. It receives its repository through the
 * constructor and forwards only GetAllContacts to it, returning the repository's list and letting
 * any exception reach the caller unchanged. The other four members never touch the repository and
 * throw NotSupportedException on every call.
 */
using velneTo.DataAcessLayer;
using velneTo.Model;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace velneTo.BusinessLogicLayer
{
    public class ContactService : IContactService
    {
        IContactRepository _contactRepository;
        // Constructor Injection
        public ContactService(IContactRepository contactrepo)
        {
            _contactRepository = contactrepo;
        }

        public void AddContact(ContactRespoonseModel contact)
        {
            throw new NotSupportedException();
        }

        public void DeleteContact(int id)
        {
            throw new NotSupportedException();
        }

        public async Task<List<ContactRespoonseModel>> GetAllContacts()
        {
            try
            {
                // Call Data AccessLayer
                return await _contactRepository.GetAllContacts();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public ContactRespoonseModel GetContactById(int id)
        {
            throw new NotSupportedException();
        }

        public void UpdateContact(ContactRespoonseModel contact)
        {
            throw new NotSupportedException();
        }
    }
}
