// Stand-in for the production API and its file host, which are not reachable here: a small working
// replacement that answers the routes MainWindow and JobLoader call, from data.json beside it, and
// serves the gang-sheet files of files/. It is not the real service.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var dir = AppContext.BaseDirectory;
var data = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "data.json")))!;
var loggedIn = new ConcurrentDictionary<int, bool>();
var app = WebApplication.Create(args);

JsonNode? Machine(HttpContext c) => data["machines"]!.AsArray()
	.FirstOrDefault(m => c.Request.Headers.Authorization.ToString() == $"Token token={m!["token"]}");

// The sheets of a batch, job or order, in the data's order, each pointing at this host's files/.
JsonArray Sheets(string key, int id, HttpContext c) => new(data["gang_sheets"]!.AsArray()
	.Where(s => (int?)s![key] == id)
	.Select(s =>
	{
		var sheet = s!.DeepClone();
		sheet["url"] = $"{c.Request.Scheme}://{c.Request.Host}/files/{Uri.EscapeDataString((string)s["filename"]!)}";
		return sheet;
	}).ToArray());

IResult Batch(JsonNode? b, HttpContext c)
{
	if (b == null) return Results.NotFound();
	var batch = b.DeepClone();
	batch["jobs_count"] = Sheets("batch_id", (int)b["id"]!, c).Count;
	return Results.Json(batch);
}

// The program downloads the files without the token, as from a plain file host.
app.Use(async (c, next) =>
{
	if (c.Request.Path.StartsWithSegments("/files") || Machine(c) != null) await next();
	else c.Response.StatusCode = 401;
});

app.MapGet("status/machine", (HttpContext c) =>
{
	var m = Machine(c)!;
	return Results.Json(new { id = (int)m["id"]!, name = (string?)m["name"], status = (string?)m["status"] });
});

app.MapPost("employees/login", async (HttpContext c) =>
{
	var pin = (await c.Request.ReadFormAsync())["access_pin"].ToString();
	var e = data["employees"]!.AsArray().FirstOrDefault(e => (string?)e!["access_pin"] == pin);
	if (e == null) return Results.Json(new { message = "Unknown access PIN" }, statusCode: 401);
	loggedIn[(int)e["id"]!] = true;
	return Results.Json(new { message = "Logged in", employee_id = (int)e["id"]!, employee_name = (string?)e["name"] });
});

app.MapPost("employees/{id:int}/logout", (int id) => loggedIn.TryRemove(id, out _) ? Results.Json(new { message = "Logged out" }) : Results.NotFound());

app.MapGet("cut_batches", (HttpContext c) => Batch(data["batches"]!.AsArray().FirstOrDefault(b => (string?)b!["workflow_state"] == "ready"), c));

app.MapGet("cut_batches/{id:int}/batch_by_id", (int id, HttpContext c) => Batch(data["batches"]!.AsArray().FirstOrDefault(b => (int)b!["id"]! == id), c));

foreach (var (route, key) in new[] { ("cut_batches", "batch_id"), ("cut_jobs", "job_id"), ("cut_orders", "order_id") })
{
	app.MapGet(route + "/{id:int}/layout", (int id, HttpContext c) => Sheets(key, id, c) is { Count: > 0 } sheets ? Results.Json(sheets) : Results.NotFound());
}

app.MapGet("files/{filename}", (string filename) =>
{
	var path = Path.Combine(dir, "files", filename);
	return File.Exists(path) ? Results.File(path) : Results.NotFound();
});

app.Run(app.Configuration["urls"] ?? "http://127.0.0.1:5080");
