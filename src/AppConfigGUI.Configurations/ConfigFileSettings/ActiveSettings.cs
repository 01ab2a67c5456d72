/*
 * Holds the DynamicSettings built from a configuration file and tells registered observers
 * whenever they change. The settings are created once, from the configuration and the CompanyCode
 * setting. Update applies new values and then notifies, and nothing is written to disk until Save
 * is called.
 */
using System.Collections.Generic;
using AppConfigGUI.Core.Patterns;
using ADToBelterenSync.API.Configurations;
using ADToBelterenSync.API.Config;

namespace AppConfigGUI.Configurations.ConfigFileSettings
{
    public class ActiveSettings(System.Configuration.Configuration configuration) : IObservable
    {
        private readonly System.Configuration.Configuration _config = configuration;
        private readonly IList<IObserver> _observers = [];
        
        public DynamicSettings DynamicSettings { get; private set; } = ConfigureSettings(configuration);

        private static DynamicSettings ConfigureSettings(System.Configuration.Configuration configuration)
        {
            var companyCode = Configuration.GetConfiguration().GetSection("CompanyCode").Value;
            return new DynamicSettingsFactory(configuration, companyCode).Create();
        }

        public void Update(DynamicSettings settings)
        {
            // The existing instance receives the new values rather than being replaced, so any
            // reference already handed out through DynamicSettings still points to the current
            // object.
            DynamicSettings.Update(settings);
            NotifyObservers();
        }

        public void Save()
        {
            _config.Save();
        }

        public void AddObserver(IObserver observer)
        {
            _observers.Add(observer);
        }

        public void RemoveObserver(IObserver observer)
        {
            _observers.Remove(observer);
        }

        public void NotifyObservers()
        {
            foreach (var observer in _observers)
            {
                observer.Update(this);
            }
        }
    }
}
