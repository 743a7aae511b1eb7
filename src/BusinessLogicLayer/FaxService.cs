/*
 * Business-layer pass-through over an injected IFaxRepository. Each method hands its arguments to
 * the repository and returns the repository's task unchanged, so results, error models and
 * exceptions are whatever the repository produces. Subscriptions reads the repository's property
 * on each access rather than keeping a copy, so with FaxRepository it shows the latest
 * GetSubscriptionsAsync outcome.
 */
using velneTo.DataAcessLayer;
using velneTo.Model;
using System;
using System.Threading.Tasks;

namespace velneTo.BusinessLogicLayer
{
    public class FaxService : IFaxService
    {
        // Declare private variable for repository
        IFaxRepository _faxRepository;

        // Constructor Injection
        public FaxService(IFaxRepository faxrepo)
        {
            _faxRepository = faxrepo;
        }

        public Task<GetFaxesResponseModel> GetFaxesAsync(int pageNumber, int pageSize, string status, string search, string sortOrder)
        {
            try
            {
                // Call Data AccessLayer
                return _faxRepository.GetFaxesAsync(pageNumber,pageSize,status,search,sortOrder);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Task<SendFaxResult> SendFaxAsync(SendFaxRequestModel sendRequest)
        {
            try
            {
                // Call Data AccessLayer
                return _faxRepository.SendFaxAsync(sendRequest);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// With FaxRepository the bool only reports success; the loaded data is read afterwards
        /// through Subscriptions.
        /// </summary>
        public Task<bool> GetSubscriptionsAsync()
        {
           return _faxRepository.GetSubscriptionsAsync();
        }

        public SubscriptionsResponse? Subscriptions
        {
            get
            {
                return _faxRepository.Subscriptions;
            }
        }
    }
}
