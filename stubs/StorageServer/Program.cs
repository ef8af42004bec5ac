// Stand-in for the storage service: starts the in-memory service, e.g. with --urls http://127.0.0.1:5080.
namespace StorageServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            StorageServerApp.Build(args).Run();
        }
    }
}
