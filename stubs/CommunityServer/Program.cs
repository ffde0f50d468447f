// A stand-in for the community's server, so the launcher's community jobs run without it: the v1
// routes that CommunityApiClient, ApiStatusClient and TroubleshootRulesFeed call, and an unsigned
// manifest with its mod, notes and poster. Everything lives in memory and starts again at each run.
// Started with `dotnet run --project stubs/CommunityServer`, on http://127.0.0.1:5080 unless --urls
// says otherwise.
using CommunityServer;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
// The JSON options of a web host are the web defaults, as ApiJson.Options: camelCase names,
// numbers for enums, ISO dates.
var app = builder.Build();

var community = new Community(DateTimeOffset.UtcNow);
var gate = new SemaphoreSlim(1, 1);
// One call at a time reads or changes the community.
async ValueTask<object?> Serialised(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
{
    await gate.WaitAsync();
    try { return await next(context); }
    finally { gate.Release(); }
}

var open = app.MapGroup("/v1").AddEndpointFilter(Serialised);
var account = app.MapGroup("/v1").AddEndpointFilter(Serialised)
    .AddEndpointFilter((context, next) =>
    {
        // A call for the account needs a session token still good, as the client expects: 401 otherwise.
        if (Api.Bearer(community, context.HttpContext, DateTimeOffset.UtcNow) is not { } driver)
            return ValueTask.FromResult<object?>(Api.Refuse(StatusCodes.Status401Unauthorized, "signed_out"));
        context.HttpContext.Items[nameof(Driver)] = driver;
        return next(context);
    });

PublicRoutes.Map(app, open, community);
AccountRoutes.Map(account, community);
RewardRoutes.Map(open, account, community);
CompanyRoutes.Map(open, account, community);
BoardRoutes.Map(open, account, community);
StaffRoutes.Map(account, community);

app.Run();
