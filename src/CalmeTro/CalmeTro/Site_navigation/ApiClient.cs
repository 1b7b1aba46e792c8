namespace CalmeTro.Site_navigation
{
    public class ApiClient
    {
        private readonly string Token;
        private readonly string ServerIp;
        private readonly int Port;

        public ApiClient(string token, string serverIp, int port)
        {
            Token = token;
            ServerIp = serverIp;
            Port = port;
        }
    }
}
