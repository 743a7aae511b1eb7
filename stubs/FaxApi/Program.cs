// Stand-in for the fax platform's message and account APIs, run on its own:
//   dotnet run --project stubs/FaxApi -- --urls http://127.0.0.1:5080
// It starts unpaid: no account has a subscription, so every send is refused.
using FaxApi;

await new FaxPlatform().Build(args).RunAsync();
