/*
 * Builds the application's dependency-injection container once, in the constructor, for resolving
 * view models, services and repositories.
 */
using velneTo.BusinessLogicLayer;
using velneTo.DataAcessLayer;
using velneTo.ViewModel;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace velneTo.Services
{
    public class ServiceLocator
    {
        public readonly ServiceProvider ServiceProvider;

        public ServiceLocator()
        {
            var services = new ServiceCollection();
            ConfigureServices(services);
            // All registrations must be made before this call, because the built provider does not
            // see later changes to the collection.
            ServiceProvider = services.BuildServiceProvider();
        }

        private void ConfigureServices(IServiceCollection services)
        {
            // Any exception while registering is swallowed, so the provider is still built with
            // whatever was registered before it.
            try
            { 
                //ViewModels
                services.AddSingleton<HomeViewModel>();
                // Singletons such as HomeViewModel keep one shared instance for the container's
                // lifetime, while transient types such as this one are created anew on every
                // resolve.
                services.AddTransient<LoginViewModel>();
                services.AddSingleton<RecipientViewModel>();
                services.AddSingleton<SendConfirmationViewModel>();
                services.AddTransient<SendFaxViewModel>();
                services.AddTransient<OutboxViewModel>();
                services.AddTransient<ContactsViewModel>();

                //Services
                services.AddTransient<IFaxService, FaxService>();

                //Repositories
                services.AddTransient<IFaxRepository, FaxRepository>();

                //Services
                services.AddTransient<IContactService, ContactService>();

                //Repositories
                services.AddTransient<IContactRepository, ContactRepository>();
            }
            catch (Exception)
            {
            }
        }
    }
}
