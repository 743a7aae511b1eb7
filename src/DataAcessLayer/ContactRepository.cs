/*
 * Serves contact data from a hard-coded, in-memory list rather than from any external store.
 * GetAllContacts is the only member that returns data: each call builds eight new contact objects,
 * with their phone and email arrays, and returns them in an already completed task. The class
 * keeps no fields, so instances share no state and calls can come in any order. The lookup, add,
 * update and delete members all throw NotSupportedException, so a caller working through
 * IContactRepository can get data only from the list call.
 */
using velneTo.Model;

namespace velneTo.DataAcessLayer
{
    /// <summary>
    /// Implements IContactRepository, so code written against that interface can receive this
    /// class. Of the members shown here, only GetAllContacts completes without throwing.
    /// </summary>
    public class ContactRepository : IContactRepository
    {
        /// <summary>
        /// Takes no arguments and sets nothing, because the class has no fields and every contact
        /// is created inside GetAllContacts.
        /// </summary>
        public ContactRepository()
        {

        }

        /// <summary>
        /// Declared async but never awaits, so the whole body runs synchronously on the caller's
        /// thread and the Task is already complete when it is returned. Any exception raised while
        /// the list is built is stored in that Task and surfaces when the caller awaits it, not at
        /// the call itself.
        /// </summary>
        public async Task<List<ContactRespoonseModel>> GetAllContacts()
        {
            try
            {
                // A new list and new element objects are built on every call. A caller may
                // therefore sort, filter or edit the result without changing what the next call
                // returns. In total the list holds eight contacts, twenty phone entries and twelve
                // email entries. Phone ids run from ph_001 to ph_020 across the contacts, so no
                // two entries share an id. Every contact has exactly one entry typed "fax", plus
                // one or two entries typed "work" or "mobile".
                var contacts = new List<ContactRespoonseModel>
                        {
                            new ContactRespoonseModel
                            {
                                // These initializers set only the name, company, phone and email
                                // members; any other member of ContactRespoonseModel keeps its
                                // default value. Phone numbers are stored as formatted strings,
                                // and the type is a lowercase word, so code that matches on type
                                // must compare against "work", "mobile" or "fax" exactly as
                                // written. The created_at values come from the DateTime(year,
                                // month, day) constructor, which gives midnight with
                                // DateTimeKind.Unspecified.
                                first_name = "Alex",
                                last_name = "Reed",
                                company_name = "Harbor Office Supplies",
                                phone_numbers = new Phone_Numbers[]
                                {
                                    new Phone_Numbers { phone_number_id = "ph_001", phone_number = "+1-202-555-0101", phone_number_type = "work", created_at = new DateTime(2023, 1, 15) },
                                    new Phone_Numbers { phone_number_id = "ph_002", phone_number = "+1-202-555-0102", phone_number_type = "mobile", created_at = new DateTime(2023, 3, 22) },
                                    new Phone_Numbers { phone_number_id = "ph_003", phone_number = "+1-202-555-0103", phone_number_type = "fax", created_at = new DateTime(2023, 3, 22) }
                                },
                                email_addresses = new Email_Addresses[]
                                {
                                    new Email_Addresses { email_address = "alex.reed@company1.example" },
                                    new Email_Addresses { email_address = "alex.reed@mail.example" }
                                }
                            },
                            new ContactRespoonseModel
                            {
                                first_name = "Blake",
                                last_name = "Morgan",
                                company_name = "Summit Ledger Group",
                                phone_numbers = new Phone_Numbers[]
                                {
                                    new Phone_Numbers { phone_number_id = "ph_004", phone_number = "+1-202-555-0104", phone_number_type = "work", created_at = new DateTime(2022, 7, 10) },
                                    new Phone_Numbers { phone_number_id = "ph_005", phone_number = "+1-202-555-0105", phone_number_type = "fax", created_at = new DateTime(2022, 7, 10) }
                                },
                                email_addresses = new Email_Addresses[]
                                {
                                    new Email_Addresses { email_address = "blake.morgan@company2.example" }
                                }
                            },
                            new ContactRespoonseModel
                            {
                                first_name = "Casey",
                                last_name = "Brooks",
                                company_name = "Riverbend Logistics",
                                phone_numbers = new Phone_Numbers[]
                                {
                                    new Phone_Numbers { phone_number_id = "ph_006", phone_number = "+1-202-555-0106", phone_number_type = "mobile", created_at = new DateTime(2023, 5, 1) },
                                    new Phone_Numbers { phone_number_id = "ph_007", phone_number = "+1-202-555-0107", phone_number_type = "work", created_at = new DateTime(2023, 5, 1) },
                                    new Phone_Numbers { phone_number_id = "ph_008", phone_number = "+1-202-555-0108", phone_number_type = "fax", created_at = new DateTime(2023, 5, 1) }
                                },
                                email_addresses = new Email_Addresses[]
                                {
                                    new Email_Addresses { email_address = "casey.brooks@company3.example" }
                                }
                            },
                            new ContactRespoonseModel
                            {
                                first_name = "Dana",
                                last_name = "Hollis",
                                company_name = "Lakeside Trading",
                                phone_numbers = new Phone_Numbers[]
                                {
                                    new Phone_Numbers { phone_number_id = "ph_009", phone_number = "+1-202-555-0109", phone_number_type = "mobile", created_at = new DateTime(2021, 11, 30) },
                                    new Phone_Numbers { phone_number_id = "ph_010", phone_number = "+1-202-555-0110", phone_number_type = "fax", created_at = new DateTime(2021, 11, 30) }
                                },
                                email_addresses = new Email_Addresses[]
                                {
                                    new Email_Addresses { email_address = "dana.hollis@company4.example" },
                                    new Email_Addresses { email_address = "dana.hollis@mail.example" }
                                }
                            },
                            new ContactRespoonseModel
                            {
                                first_name = "Evan",
                                last_name = "Price",
                                company_name = "Pinecrest Systems",
                                phone_numbers = new Phone_Numbers[]
                                {
                                    new Phone_Numbers { phone_number_id = "ph_011", phone_number = "+1-202-555-0111", phone_number_type = "mobile", created_at = new DateTime(2024, 2, 14) },
                                    new Phone_Numbers { phone_number_id = "ph_012", phone_number = "+1-202-555-0112", phone_number_type = "work", created_at = new DateTime(2024, 2, 14) },
                                    new Phone_Numbers { phone_number_id = "ph_013", phone_number = "+1-202-555-0113", phone_number_type = "fax", created_at = new DateTime(2024, 2, 14) }
                                },
                                email_addresses = new Email_Addresses[]
                                {
                                    new Email_Addresses { email_address = "evan.price@company5.example" }
                                }
                            },
                            new ContactRespoonseModel
                            {
                                first_name = "Frankie",
                                last_name = "Lowe",
                                company_name = "Meadow Works",
                                phone_numbers = new Phone_Numbers[]
                                {
                                    new Phone_Numbers { phone_number_id = "ph_014", phone_number = "+1-202-555-0114", phone_number_type = "work", created_at = new DateTime(2022, 9, 5) },
                                    new Phone_Numbers { phone_number_id = "ph_015", phone_number = "+1-202-555-0115", phone_number_type = "fax", created_at = new DateTime(2022, 9, 5) }
                                },
                                email_addresses = new Email_Addresses[]
                                {
                                    new Email_Addresses { email_address = "frankie.lowe@company6.example" },
                                    new Email_Addresses { email_address = "frankie.lowe@mail.example" }
                                }
                            },
                            new ContactRespoonseModel
                            {
                                first_name = "Gray",
                                last_name = "Fenton",
                                company_name = "Stonegate Partners",
                                phone_numbers = new Phone_Numbers[]
                                {
                                    new Phone_Numbers { phone_number_id = "ph_016", phone_number = "+1-202-555-0116", phone_number_type = "work", created_at = new DateTime(2023, 8, 19) },
                                    new Phone_Numbers { phone_number_id = "ph_017", phone_number = "+1-202-555-0117", phone_number_type = "mobile", created_at = new DateTime(2023, 8, 19) },
                                    new Phone_Numbers { phone_number_id = "ph_018", phone_number = "+1-202-555-0118", phone_number_type = "fax", created_at = new DateTime(2023, 8, 19) }
                                },
                                email_addresses = new Email_Addresses[]
                                {
                                    new Email_Addresses { email_address = "gray.fenton@company7.example" }
                                }
                            },
                            new ContactRespoonseModel
                            {
                                first_name = "Harper",
                                last_name = "Quinn",
                                company_name = "Bluefield Exports",
                                phone_numbers = new Phone_Numbers[]
                                {
                                    new Phone_Numbers { phone_number_id = "ph_019", phone_number = "+1-202-555-0119", phone_number_type = "work", created_at = new DateTime(2020, 4, 3) },
                                    new Phone_Numbers { phone_number_id = "ph_020", phone_number = "+1-202-555-0120", phone_number_type = "fax", created_at = new DateTime(2020, 4, 3) }
                                },
                                email_addresses = new Email_Addresses[]
                                {
                                    new Email_Addresses { email_address = "harper.quinn@company8.example" },
                                    new Email_Addresses { email_address = "harper.quinn@mail.example" }
                                }
                            }
                        };

                // Nothing else keeps a reference to this list, so the caller owns it outright.
                // Contacts appear in the order they are written above, from the first initializer
                // to the eighth.
                return contacts;
            }
            catch (Exception)
            {
                // The bare throw rethrows the same exception object with its original stack trace.
                // Because the method is async, that exception goes into the returned Task rather
                // than propagating out of the call.
                throw;
            }
        }

        /// <summary>
        /// The id is never examined, and every call ends in NotSupportedException. A single contact
        /// can therefore be found only by searching the result of GetAllContacts.
        /// </summary>
        public ContactRespoonseModel GetContactById(int id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException before touching the argument, null or not. Nothing is
        /// stored, so a later GetAllContacts still returns the same eight contacts.
        /// </summary>
        public void AddContact(ContactRespoonseModel contact)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException for any contact, including null. Edits made directly to
        /// objects returned by an earlier GetAllContacts are not seen by later calls either,
        /// because each call rebuilds its data from the initializers.
        /// </summary>
        public void UpdateContact(ContactRespoonseModel contact)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException for any id, including zero and negative values. All eight
        /// contacts therefore stay in every list that GetAllContacts returns.
        /// </summary>
        public void DeleteContact(int id)
        {
            throw new NotSupportedException();
        }
    }
}
