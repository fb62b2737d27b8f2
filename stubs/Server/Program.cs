// Replacement of the lecture service's backend for local runs and tests: REST API, Pusher-style socket and a Deepgram listen stand-in, all in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

// Create loads data/schools.json into one State object and maps three groups of endpoints onto it:
// JSON routes under /api plus /broadcasting/auth, a socket at /app/{key}, and an audio socket at
// /v1/listen. Users, tokens, lectures and socket channels are changed under State.Lock, while the
// socket table itself is a concurrent dictionary. A client logs in for a bearer token that the
// RequireAuth filter checks, then opens /app/{key} to learn its socket_id. It asks
// /broadcasting/auth to sign a private-user channel for that id, subscribes with the signature and
// sets its active class, after which /api/broadcast/to-class reaches its private channels. The
// listen socket shares no state and answers each audio frame with one timed result.
LectureBackend.Create(args).Run();

public static class LectureBackend
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    /// <summary>Builds a server with its own fresh in-memory state; nothing is shared between instances.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls(DefaultUrl);

        var app = builder.Build();
        app.UseWebSockets();
        var st = new State(LoadData());
        MapApi(app, st);
        MapPusher(app, st);
        MapDeepgram(app);
        return app;
    }

    // ---------- data ----------

    class SchoolRec { public int Id; public string Name, Code; public List<ClassRec> Classes = new(); }
    class ClassRec { public int Id; public string Name; public int SchoolId; }
    class UserRec
    {
        public int Id; public string Name, Email, Role, Enrollment; public int SchoolId;
        public byte[] Salt, Hash; public List<int> ClassIds = new();
    }
    class LectureRec
    {
        public int Id, UserId, ClassId; public string Title, Description, Status;
        public DateTime Start, Created, Updated; public DateTime? End;
    }
    class Sock
    {
        public string Id, Key; public WebSocket Ws; public readonly SemaphoreSlim SendLock = new(1, 1);
        public readonly HashSet<string> Channels = new(); public int? ActiveClass;
    }
    record Data(string Version, string Url, List<SchoolRec> Schools);

    class State
    {
        public readonly object Lock = new();
        public readonly string Version, VersionUrl;
        public readonly List<SchoolRec> Schools;
        public readonly Dictionary<int, ClassRec> Classes = new();
        public readonly List<UserRec> Users = new();
        public readonly Dictionary<string, int> Tokens = new();   // token -> user id
        public readonly List<LectureRec> Lectures = new();
        public readonly ConcurrentDictionary<string, Sock> Sockets = new();
        public readonly byte[] Secret = RandomNumberGenerator.GetBytes(32);

        public State(Data d)
        {
            Version = Environment.GetEnvironmentVariable("APP_VERSION") is { Length: > 0 } v ? v : d.Version;
            VersionUrl = d.Url; Schools = d.Schools;
            foreach (var s in Schools) foreach (var c in s.Classes) Classes[c.Id] = c;
        }
        public UserRec User(int id) => Users.FirstOrDefault(u => u.Id == id);
        public string Sign(string socketId, string channel) =>
            Convert.ToHexStringLower(HMACSHA256.HashData(Secret, Encoding.UTF8.GetBytes(socketId + ":" + channel)));
    }

    static Data LoadData()
    {
        string path = new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }
            .Select(d => Path.Combine(d, "data", "schools.json")).FirstOrDefault(File.Exists)
            ?? throw new FileNotFoundException("data/schools.json not found next to the server");
        var root = JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!;
        var schools = new List<SchoolRec>();
        var seen = new HashSet<int>();
        foreach (var s in root["schools"]!.AsArray())
        {
            var school = new SchoolRec { Id = schools.Count + 1, Name = (string)s["school_name"], Code = (string)s["school_code"] };
            foreach (var c in s["classes"]!.AsArray())
            {
                var cls = new ClassRec { Id = (int)c["id"], Name = (string)c["name"], SchoolId = school.Id };
                if (!seen.Add(cls.Id)) throw new InvalidDataException($"class id {cls.Id} is used twice in schools.json");
                school.Classes.Add(cls);
            }
            schools.Add(school);
        }
        return new Data((string)root["app_version"]?["version"] ?? "1.0", (string)root["app_version"]?["url"] ?? "", schools);
    }

    // ---------- JSON helpers ----------

    static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static IResult J(object body, int status = 200) => Results.Json(body, Json, statusCode: status);
    static IResult Msg(int status, string message) => J(new { message }, status);

    static async Task<JsonObject> Body(HttpRequest req)
    {
        try { return await JsonNode.ParseAsync(req.Body) as JsonObject ?? new JsonObject(); }
        catch (Exception) { return new JsonObject(); }
    }

    static string Str(JsonObject o, string key) => Str(o[key]);
    static string Str(JsonNode n) => n is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;

    static int? Int(JsonObject o, string key) => ParseInt(Str(o, key));
    static int? ParseInt(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;

    static bool Bool(JsonObject o, string key) =>
        o[key] is JsonValue v && (v.TryGetValue(out bool b) ? b : Str(o, key) is "1" or "true");

    static string Date(DateTime? d) => d?.ToString("yyyy-MM-dd'T'HH:mm:ss.ffffff'Z'", CultureInfo.InvariantCulture);

    static byte[] HashPw(byte[] salt, string pw) => SHA256.HashData(salt.Concat(Encoding.UTF8.GetBytes(pw)).ToArray());

    // ---------- views (call under st.Lock) ----------

    static object ClassView(ClassRec c) => new { id = c.Id, name = c.Name, school_id = c.SchoolId };

    static IEnumerable<ClassRec> SchoolClasses(State st, int schoolId) => st.Schools.First(s => s.Id == schoolId).Classes;

    static IEnumerable<ClassRec> UserClasses(State st, UserRec u) =>
        u.Role == "teacher" ? u.ClassIds.Where(st.Classes.ContainsKey).Select(id => st.Classes[id]) : SchoolClasses(st, u.SchoolId);

    static object UserView(State st, UserRec u) => new
    {
        id = u.Id, name = u.Name, email = u.Email, role = u.Role,
        school_data = new { classes = UserClasses(st, u).Select(ClassView).ToList() },
    };

    static object LectureView(State st, LectureRec l)
    {
        var t = st.User(l.UserId);
        return new
        {
            id = l.Id, user_id = l.UserId, class_id = l.ClassId, title = l.Title, description = l.Description, status = l.Status,
            start_date = Date(l.Start), end_date = Date(l.End), created_at = Date(l.Created), updated_at = Date(l.Updated),
            teacher = new { id = t.Id, name = t.Name, email = t.Email, role = t.Role },
            @class = ClassView(st.Classes[l.ClassId]),
        };
    }

    // ---------- auth ----------

    static string BearerToken(HttpRequest req)
    {
        string h = req.Headers.Authorization;
        return h != null && h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : null;
    }

    static void RequireAuth(RouteHandlerBuilder b, State st) => b.AddEndpointFilter(async (ctx, next) =>
    {
        var http = ctx.HttpContext;
        var token = BearerToken(http.Request);
        UserRec u = null;
        lock (st.Lock) if (token != null && st.Tokens.TryGetValue(token, out var id)) u = st.User(id);
        if (u == null) return Msg(401, "Unauthenticated.");
        http.Items["user"] = u; http.Items["token"] = token;
        return await next(ctx);
    });

    static UserRec Caller(HttpContext ctx) => (UserRec)ctx.Items["user"];

    // ---------- REST ----------

    static void MapApi(WebApplication app, State st)
    {
        var api = app.MapGroup("/api");

        api.MapGet("/schools", () =>
        {
            lock (st.Lock)
                return J(new { data = st.Schools.Select(s => new { school_name = s.Name, school_code = s.Code, classes = s.Classes.Select(ClassView).ToList() }).ToList() });
        });

        api.MapGet("/app-version", () => J(new { status = true, data = new { version = st.Version, url = st.VersionUrl } }));

        api.MapPost("/register", async (HttpRequest req) =>
        {
            var b = await Body(req);
            string name = Str(b, "name"), email = Str(b, "email")?.Trim(), pw = Str(b, "password"), role = Str(b, "role")?.ToLowerInvariant();
            string code = Str(b, "school_code"), enrollment = Str(b, "enrollment_number"), classes = Str(b, "classes");
            foreach (var (k, v) in new[] { ("name", name), ("email", email), ("password", pw), ("role", role), ("school_code", code) })
                if (string.IsNullOrWhiteSpace(v)) return Msg(422, $"The {k.Replace('_', ' ')} field is required.");
            if (role != "student" && role != "teacher") return Msg(422, "The selected role is invalid.");
            if (role == "student" && string.IsNullOrWhiteSpace(enrollment)) return Msg(422, "The enrollment number field is required.");
            if (role == "teacher" && string.IsNullOrWhiteSpace(classes)) return Msg(422, "The classes field is required.");
            lock (st.Lock)
            {
                var school = st.Schools.FirstOrDefault(s => s.Code == code.Trim());
                if (school == null) return Msg(422, "The selected school code is invalid.");
                var ids = new List<int>();
                if (role == "teacher")
                    foreach (var part in classes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        var id = ParseInt(part);
                        if (id == null || !school.Classes.Any(c => c.Id == id)) return Msg(422, "The selected classes are invalid.");
                        if (!ids.Contains(id.Value)) ids.Add(id.Value);
                    }
                if (st.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                    return Msg(422, "The email has already been taken.");
                var salt = RandomNumberGenerator.GetBytes(16);
                var user = new UserRec
                {
                    Id = st.Users.Count + 1, Name = name.Trim(), Email = email, Role = role, SchoolId = school.Id,
                    Enrollment = role == "student" ? enrollment.Trim() : null, Salt = salt, Hash = HashPw(salt, pw), ClassIds = ids,
                };
                st.Users.Add(user);
                return J(new { message = "Registered", user = UserView(st, user) }, 201);
            }
        });

        api.MapPost("/login", async (HttpRequest req) =>
        {
            var b = await Body(req);
            string email = Str(b, "email")?.Trim(), pw = Str(b, "password");
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pw)) return Msg(422, "The email and password fields are required.");
            lock (st.Lock)
            {
                var u = st.Users.FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
                if (u == null || !CryptographicOperations.FixedTimeEquals(u.Hash, HashPw(u.Salt, pw))) return Msg(401, "Invalid credentials");
                var held = st.Tokens.Where(kv => kv.Value == u.Id).Select(kv => kv.Key).ToList();
                if (held.Count > 0 && !Bool(b, "force")) return Msg(409, "Already logged in on another device");
                foreach (var t in held) st.Tokens.Remove(t);
                var token = u.Id + "|" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
                st.Tokens[token] = u.Id;
                return J(new { token, user = UserView(st, u) });
            }
        });

        RequireAuth(api.MapPost("/logout", (HttpContext ctx) =>
        {
            lock (st.Lock) st.Tokens.Remove((string)ctx.Items["token"]);
            return Msg(200, "Logged out");
        }), st);

        api.MapPost("/forget-password", async (HttpRequest req) =>
        {
            var email = Str(await Body(req), "email")?.Trim();
            if (string.IsNullOrEmpty(email)) return Msg(422, "The email field is required.");
            lock (st.Lock)
                return st.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))
                    ? Msg(200, "Password reset link sent")
                    : Msg(404, "We can't find a user with that email address.");
        });

        RequireAuth(api.MapGet("/lectures/teacher/classes", (HttpRequest req) =>
        {
            var id = ParseInt(req.Query["user_id"]);
            if (id == null) return Msg(422, "The user id field is required.");
            lock (st.Lock)
            {
                var u = st.User(id.Value);
                if (u == null) return Msg(404, "User not found.");
                return J(new { school_classes = SchoolClasses(st, u.SchoolId).Select(ClassView).ToList() });
            }
        }), st);

        RequireAuth(api.MapPut("/lectures/teacher/classes", async (HttpRequest req) =>
        {
            var b = await Body(req);
            var id = Int(b, "user_id");
            if (id == null) return Msg(422, "The user id field is required.");
            if (b["class_ids"] is not JsonArray arr) return Msg(422, "The class ids field is required.");
            lock (st.Lock)
            {
                var u = st.User(id.Value);
                if (u == null) return Msg(404, "User not found.");
                if (u.Role != "teacher") return Msg(422, "The user is not a teacher.");
                var ids = new List<int>();
                foreach (var n in arr)
                {
                    var cid = ParseInt(Str(n));
                    if (cid == null || !st.Classes.TryGetValue(cid.Value, out var c) || c.SchoolId != u.SchoolId)
                        return Msg(422, "The selected class ids are invalid.");
                    if (!ids.Contains(cid.Value)) ids.Add(cid.Value);
                }
                u.ClassIds = ids;
                return J(new { message = "Classes updated", user = UserView(st, u) });
            }
        }), st);

        RequireAuth(api.MapPost("/lectures/start", async (HttpRequest req) =>
        {
            var b = await Body(req);
            int? classId = Int(b, "class_id"), userId = Int(b, "user_id");
            if (classId == null || userId == null) return Msg(422, "The class id and user id fields are required.");
            lock (st.Lock)
            {
                var u = st.User(userId.Value);
                if (u == null || u.Role != "teacher") return Msg(422, "The selected user is not a teacher.");
                if (!st.Classes.TryGetValue(classId.Value, out var cls)) return Msg(422, "The selected class id is invalid.");
                var ongoing = st.Lectures.Where(l => l.ClassId == cls.Id && l.Status == "ongoing").ToList();
                var other = ongoing.FirstOrDefault(l => l.UserId != u.Id);
                if (other != null)
                    return J(new { error = "other_teacher_ongoing", message = "Another teacher already has an ongoing lecture in this class.", ongoing_lecture = LectureView(st, other) }, 409);
                var own = ongoing.FirstOrDefault();
                if (own != null) return J(new { lecture = LectureView(st, own) });
                var now = DateTime.UtcNow;
                var title = Str(b, "title");
                var lec = new LectureRec
                {
                    Id = st.Lectures.Count + 1, UserId = u.Id, ClassId = cls.Id, Title = string.IsNullOrWhiteSpace(title) ? cls.Name : title,
                    Description = "", Status = "ongoing", Start = now, Created = now, Updated = now,
                };
                st.Lectures.Add(lec);
                return J(new { lecture = LectureView(st, lec) }, 201);
            }
        }), st);

        RequireAuth(api.MapPost("/lectures/stop", async (HttpRequest req) =>
        {
            var b = await Body(req);
            int? classId = Int(b, "class_id"), userId = Int(b, "user_id");
            if (classId == null || userId == null) return Msg(422, "The class id and user id fields are required.");
            lock (st.Lock)
            {
                var lec = st.Lectures.FirstOrDefault(l => l.UserId == userId && l.ClassId == classId && l.Status == "ongoing");
                if (lec == null) return Msg(404, "No ongoing lecture found for this teacher and class.");
                var now = DateTime.UtcNow;
                lec.Status = "completed"; lec.End = now; lec.Updated = now;
                if (Str(b, "description") is { } d) lec.Description = d;
                if (Str(b, "title") is { Length: > 0 } t) lec.Title = t;
                return J(new { lecture = LectureView(st, lec) });
            }
        }), st);

        RequireAuth(api.MapPut("/lectures/{id:int}/description", async (int id, HttpRequest req) =>
        {
            var b = await Body(req);
            var userId = Int(b, "user_id");
            var desc = Str(b, "description");
            if (userId == null || desc == null) return Msg(422, "The user id and description fields are required.");
            lock (st.Lock)
            {
                var lec = st.Lectures.FirstOrDefault(l => l.Id == id);
                if (lec == null) return Msg(404, "Lecture not found.");
                if (lec.UserId != userId) return Msg(403, "This lecture belongs to another teacher.");
                lec.Description = desc; lec.Updated = DateTime.UtcNow;
                return J(new { lecture = LectureView(st, lec) });
            }
        }), st);

        RequireAuth(api.MapGet("/lectures/teacher", (HttpRequest req) => LectureList(st, req, "teacher")), st);
        RequireAuth(api.MapGet("/lectures/student", (HttpRequest req) => LectureList(st, req, "student")), st);

        RequireAuth(api.MapPost("/broadcast/to-class", async (HttpContext ctx) =>
        {
            var teacher = Caller(ctx);
            if (teacher.Role != "teacher") return Msg(403, "Only teachers can broadcast.");
            var b = await Body(ctx.Request);
            var message = Str(b, "message");
            var classId = Int(b, "class_id");
            if (message == null || classId == null) return Msg(422, "The message and class id fields are required.");
            var inner = JsonSerializer.Serialize(new { message, classId = classId.Value, userId = teacher.Id }, Json);
            var sends = new List<(Sock, string)>();
            int recipients = 0;
            lock (st.Lock)
                foreach (var s in st.Sockets.Values.Where(s => s.ActiveClass == classId))
                {
                    var chans = s.Channels.Where(c => c.StartsWith("private-")).ToList();
                    if (chans.Count > 0) recipients++;
                    foreach (var c in chans) sends.Add((s, JsonSerializer.Serialize(new { @event = "unity.message.received", channel = c, data = inner }, Json)));
                }
            await Task.WhenAll(sends.Select(x => Send(x.Item1, x.Item2)));
            return J(new { success = true, recipients });
        }), st);

        RequireAuth(api.MapGet("/active-class", (HttpRequest req) =>
        {
            if (!st.Sockets.TryGetValue(req.Query["socket_id"].ToString(), out var s)) return UnknownSocket();
            lock (st.Lock) return J(new { success = true, active_class_id = s.ActiveClass });
        }), st);

        RequireAuth(api.MapPost("/active-class", async (HttpRequest req) =>
        {
            var b = await Body(req);
            var classId = Int(b, "class_id");
            if (classId == null) return J(new { success = false, message = "The class id field is required." }, 422);
            if (!st.Sockets.TryGetValue(Str(b, "socket_id") ?? "", out var s)) return UnknownSocket();
            lock (st.Lock) s.ActiveClass = classId;
            return J(new { success = true, active_class_id = classId });
        }), st);

        RequireAuth(api.MapDelete("/active-class", (HttpRequest req) =>
        {
            if (!st.Sockets.TryGetValue(req.Query["socket_id"].ToString(), out var s)) return UnknownSocket();
            lock (st.Lock) s.ActiveClass = null;
            return J(new { success = true });
        }), st);

        RequireAuth(app.MapPost("/broadcasting/auth", async (HttpContext ctx) =>
        {
            var b = await Body(ctx.Request);
            string channel = Str(b, "channel_name"), socketId = Str(b, "socket_id");
            var parts = channel?.Split('.');
            if (socketId == null || parts == null || parts.Length < 3 || parts[0] != "private-user" || parts[1] != Caller(ctx).Id.ToString(CultureInfo.InvariantCulture))
                return Msg(403, "This action is unauthorized.");
            if (!st.Sockets.TryGetValue(socketId, out var s)) return Msg(403, "This action is unauthorized.");
            return J(new { auth = s.Key + ":" + st.Sign(socketId, channel) });
        }), st);
    }

    static IResult UnknownSocket() => J(new { success = false, message = "Unknown socket id." }, 404);

    static IResult LectureList(State st, HttpRequest req, string role)
    {
        var id = ParseInt(req.Query["user_id"]);
        if (id == null) return Msg(422, "The user id field is required.");
        lock (st.Lock)
        {
            var u = st.User(id.Value);
            if (u == null) return Msg(404, "User not found.");
            if (u.Role != role) return Msg(422, $"The user is not a {role}.");
            var classes = UserClasses(st, u).ToList();
            var mine = role == "teacher"
                ? st.Lectures.Where(l => l.UserId == u.Id)
                : st.Lectures.Where(l => st.Classes[l.ClassId].SchoolId == u.SchoolId);
            var list = mine.OrderByDescending(l => l.Start).ThenByDescending(l => l.Id).ToList();
            var ongoing = list.Where(l => l.Status == "ongoing").Select(l => LectureView(st, l)).ToList();
            var completed = list.Where(l => l.Status == "completed").Select(l => LectureView(st, l)).ToList();
            return J(new
            {
                ongoing_lectures = ongoing, completed_lectures = completed, total_ongoing = ongoing.Count, total_completed = completed.Count,
                assigned_classes = classes.Select(c => c.Name).ToList(),
            });
        }
    }

    // ---------- websockets ----------

    static async Task Send(Sock s, string text)
    {
        await s.SendLock.WaitAsync();
        try
        {
            if (s.Ws.State == WebSocketState.Open)
                await s.Ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception) { /* the socket's own loop notices the failure and cleans up */ }
        finally { s.SendLock.Release(); }
    }

    /// <summary>Reads one whole message; null when the peer closed or the connection broke.</summary>
    static async Task<(WebSocketMessageType Type, byte[] Data)?> Receive(WebSocket ws, CancellationToken ct)
    {
        var buf = new byte[16 * 1024];
        using var ms = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await ws.ReceiveAsync(buf, ct);
                if (r.MessageType == WebSocketMessageType.Close) return null;
                ms.Write(buf, 0, r.Count);
                if (r.EndOfMessage) return (r.MessageType, ms.ToArray());
            }
        }
        catch (Exception) { return null; }
    }

    static async Task CloseQuietly(WebSocket ws, SemaphoreSlim sendLock, WebSocketCloseStatus status = WebSocketCloseStatus.NormalClosure)
    {
        await sendLock.WaitAsync();
        try
        {
            if (ws.State is WebSocketState.Open or WebSocketState.CloseReceived)
                await ws.CloseOutputAsync(status, "", CancellationToken.None);
        }
        catch (Exception) { }
        finally { sendLock.Release(); }
    }

    /// <summary>A token for a socket's receive loop: when the server stops, the socket is sent a close frame and
    /// the loop gets a second to see the peer's answer, so stopping the host does not wait on open sockets.</summary>
    static CancellationTokenSource LoopToken(HttpContext ctx, WebSocket ws, SemaphoreSlim sendLock)
    {
        var cts = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted);
        var stopping = ctx.RequestServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping;
        ctx.Response.RegisterForDispose(stopping.Register(() =>
        {
            _ = CloseQuietly(ws, sendLock, WebSocketCloseStatus.EndpointUnavailable);
            try { cts.CancelAfter(1000); } catch (ObjectDisposedException) { }
        }));
        return cts;
    }

    static void MapPusher(WebApplication app, State st)
    {
        app.Map("/app/{key}", async (HttpContext ctx, string key) =>
        {
            // Any key in the path is accepted and echoed back in signatures here, whereas Pusher
            // refuses a connection whose app key it does not know.
            if (!ctx.WebSockets.IsWebSocketRequest) return Results.BadRequest();
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            var sock = new Sock { Ws = ws, Key = key };
            do sock.Id = $"{RandomNumberGenerator.GetInt32(1, 1_000_000_000)}.{RandomNumberGenerator.GetInt32(1, 1_000_000_000)}";
            while (!st.Sockets.TryAdd(sock.Id, sock));
            try
            {
                var est = JsonSerializer.Serialize(new { socket_id = sock.Id, activity_timeout = 30 }, Json);
                await Send(sock, JsonSerializer.Serialize(new { @event = "pusher:connection_established", data = est }, Json));
                using var loop = LoopToken(ctx, ws, sock.SendLock);
                while (await Receive(ws, loop.Token) is { } m)
                    if (m.Type == WebSocketMessageType.Text) await HandlePusher(st, sock, Encoding.UTF8.GetString(m.Data));
            }
            finally
            {
                st.Sockets.TryRemove(sock.Id, out _);
                await CloseQuietly(ws, sock.SendLock);
            }
            return Results.Empty;
        });
    }

    static async Task HandlePusher(State st, Sock sock, string text)
    {
        JsonObject msg;
        try { msg = JsonNode.Parse(text) as JsonObject; } catch (Exception) { return; }
        if (msg == null) return;
        var data = msg["data"] as JsonObject ?? new JsonObject();
        switch (Str(msg, "event"))
        {
            case "pusher:ping":
                await Send(sock, "{\"event\":\"pusher:pong\",\"data\":\"{}\"}");
                break;
            case "pusher:subscribe":
                var channel = Str(data, "channel");
                var auth = Str(data, "auth") ?? "";
                var expected = channel == null ? null : sock.Key + ":" + st.Sign(sock.Id, channel);
                // Every subscribe needs a matching signature here, public channel names included,
                // whereas Pusher lets clients join public channels with no auth field. Only
                // private-user channels can get a signature from /broadcasting/auth, so other
                // channels cannot be joined at all.
                if (channel == null || !CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(auth), Encoding.UTF8.GetBytes(expected)))
                {
                    await Send(sock, JsonSerializer.Serialize(new { @event = "pusher:error", data = new { message = channel == null ? "Missing channel" : "Invalid signature", code = 4009 } }, Json));
                    break;
                }
                lock (st.Lock) sock.Channels.Add(channel);
                await Send(sock, JsonSerializer.Serialize(new { @event = "pusher_internal:subscription_succeeded", channel, data = "{}" }, Json));
                break;
            case "pusher:unsubscribe":
                if (Str(data, "channel") is { } ch) lock (st.Lock) sock.Channels.Remove(ch);
                break;
        }
    }

    static void MapDeepgram(WebApplication app)
    {
        // The connection is accepted without checking an Authorization header, and query
        // parameters such as encoding or sample_rate are ignored. Deepgram rejects unauthenticated
        // connections and takes those settings from the query string. Here the rate changes only
        // through a text message that carries sample_rate.
        app.Map("/v1/listen", async (HttpContext ctx) =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest) return Results.BadRequest();
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            var sendLock = new SemaphoreSlim(1, 1);
            int rate = 16000;   // linear16: two bytes a sample
            double elapsed = 0;   // seconds of audio before the current frame
            using var loop = LoopToken(ctx, ws, sendLock);
            while (await Receive(ws, loop.Token) is { } m)
            {
                if (m.Type == WebSocketMessageType.Text)
                {
                    JsonObject o = null;
                    try { o = JsonNode.Parse(m.Data) as JsonObject; } catch (Exception) { }
                    if (o == null) continue;
                    // CloseStream ends the loop and closes the socket without sending any final
                    // metadata message, which Deepgram sends before it closes.
                    if (Str(o, "type") == "CloseStream") break;
                    if (Int(o, "sample_rate") is int r and > 0) rate = r;
                    continue;
                }
                double seconds = m.Data.Length / (2.0 * rate);
                // Each binary frame gets exactly one final result whose transcript is always empty
                // with confidence 0. Deepgram instead returns the words it recognized and does not
                // tie results one-to-one to frames. The timing is still derived from the frame: at
                // 16000 Hz, a 32000-byte frame gives a duration of 1 second, and the next result
                // starts at 1.
                var result = new
                {
                    type = "Results",
                    start = Math.Round(elapsed, 6),
                    duration = Math.Round(seconds, 6),
                    is_final = true,
                    channel = new { alternatives = new[] { new { transcript = "", confidence = 0 } } },
                };
                elapsed += seconds;
                await sendLock.WaitAsync();
                try { await ws.SendAsync(JsonSerializer.SerializeToUtf8Bytes(result, Json), WebSocketMessageType.Text, true, CancellationToken.None); }
                catch (Exception) { break; }
                finally { sendLock.Release(); }
            }
            await CloseQuietly(ws, sendLock);
            return Results.Empty;
        });
    }
}
