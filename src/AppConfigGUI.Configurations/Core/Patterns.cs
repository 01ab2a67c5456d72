/*
 * A minimal observer pattern: observables keep a set of observers and pass themselves to each
 * observer's Update.
 */
namespace AppConfigGUI.Core.Patterns
{
    public interface IObservable
    {
        void AddObserver(IObserver observer);
        void RemoveObserver(IObserver observer);
        void NotifyObservers();
    }

    public interface IObserver
    {
        void Update(IObservable observable);
    }
}
