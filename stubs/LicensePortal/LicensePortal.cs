// Stand-in for the licence portal, a licence server that can't be had here. It serves on this
// machine, refuses every company-code lookup (404, as for an unknown code) and answers
// getmobileappversion with the latest app version that it was started with, as a JSON string.
// Start: dotnet run --project stubs/LicensePortal -- http://127.0.0.1:5080/ 1.2.0.0
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public static class LicensePortal
{
    // How many requests it has answered.
    public static int Answered;

    public static HttpListener Start(string prefix, string latestVersion)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                if (context.Request.Url.AbsolutePath == "/api/functions/getmobileappversion")
                {
                    var body = Encoding.UTF8.GetBytes("\"" + latestVersion + "\"");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
                Interlocked.Increment(ref Answered);
            }
        });
        return listener;
    }

    static void Main(string[] args)
    {
        Start(args[0], args[1]);
        Console.WriteLine("licence portal stand-in at " + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }
}
