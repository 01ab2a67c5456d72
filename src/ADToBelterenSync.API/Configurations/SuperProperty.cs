/*
 * Pairs a getter and setter delegate; by default reads give default(T) and writes do nothing.
 */
namespace ADToBelterenSync.API.Configurations
{
    public class SuperProperty<T>
    {
        public SuperProperty()
        {
            Get = () => default;
            Set = obj => { };
        }
        public Func<T> Get { get; set; }
        public Action<T> Set { get; set; }
    }
}
