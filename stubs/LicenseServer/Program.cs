// Stand-in licence server for the app: it issues no licence and refuses every request.
var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
{
    // The app's string resource license_server_url names this address.
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
var app = builder.Build();

app.MapPost("/api/license/activate", () => Results.Json(new { isLicensed = false, message = "This activation code is not valid.", token = (string)null, expiresAtUtc = (string)null }));
app.MapPost("/api/license/validate", () => Results.Json(new { isLicensed = false, message = "This licence is not valid.", token = (string)null, expiresAtUtc = (string)null }));

app.Run();
