/*
 * Singleton for GET requests: Get appends the path to App.URL and returns the body text from one
 * shared HttpClient, which throws on a failure status.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace CalmeTro.Services
{
    public class NavigationService
    {
        private static readonly HttpClient Cliente = new HttpClient();

        public static NavigationService Instance { get; } = new NavigationService();

        public Task<string> Get(string path)
        {
            return Cliente.GetStringAsync(App.URL + path);
        }
    }
}
