// Stand-ins for two plug-ins: the vibration plug-in (a device, absent here) and the names
// generator, which hands on to Bogus for a random first name.
namespace Rfilkov
{
    public static class Vibration
    {
        public static void Init() { }
    }
}

namespace AINamesGenerator
{
    public static class Utils
    {
        public static string GetRandomName() => new Bogus.Faker().Name.FirstName();
    }
}
