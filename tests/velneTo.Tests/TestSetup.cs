using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using FaxApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using velneTo.Services;
using Xunit;

// The view models share singletons (settings, the messenger, the subscription cache).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace velneTo.Tests;

internal static class TestSetup
{
    /// <summary>The fax platform stand-in that the program's settings point at.</summary>
    internal static FaxPlatform Platform { get; } = new();

    /// <summary>Requests that the stand-in answers with 503, as a failing server would.</summary>
    internal static Func<HttpRequest, bool>? FailWhen { get; set; }

    /// <summary>
    /// Points LocalApplicationData at a fresh folder, starts the fax platform stand-in on
    /// 127.0.0.1 and points the settings at it, before any of the program's classes run.
    /// Sign-in points at a loopback port where nothing answers.
    /// </summary>
    [ModuleInitializer]
    internal static void Start()
    {
        var folder = Path.Combine(Path.GetTempPath(), "velneTo.Tests", Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);

        var app = Platform.Build(new[] { "--urls", "http://127.0.0.1:0" });
        app.Use(async (context, next) =>
        {
            if (FailWhen?.Invoke(context.Request) == true)
                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
            else
                await next();
        });
        app.StartAsync().GetAwaiter().GetResult();
        var url = app.Urls.First();

        var unused = new TcpListener(IPAddress.Loopback, 0);
        unused.Start();
        var deadPort = ((IPEndPoint)unused.LocalEndpoint).Port;
        unused.Stop();

        var settings = SettingsService.Instance.Settings;
        settings.MessageApiBaseUrl = $"{url}/message-api/";
        settings.AccountApiBaseUrl = $"{url}/account-api/";
        settings.Auth0Domain = $"127.0.0.1:{deadPort}";
    }

    /// <summary>
    /// Signs the program in as a new account of the stand-in, with a token valid for an hour.
    /// </summary>
    internal static FaxAccount SignInAsNewAccount()
    {
        var token = Guid.NewGuid().ToString();
        SignIn(token, DateTimeOffset.Now.AddHours(1));
        return Platform.Account(token);
    }

    internal static void SignIn(string token, DateTimeOffset expiry)
    {
        // Set on the settings object: the Windows data protection that the Token setter uses
        // does not run on Linux, and a token that does not decrypt is read as it stands.
        SettingsService.Instance.Settings.Token = token;
        SettingsService.Instance.Settings.TokenExpiry = expiry;
    }

    /// <summary>The document FaxRepository uploads, at the path it reads.</summary>
    internal static string DocumentPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        @"zenbeRex Print Driver\Print\InProcess.tif");
}
