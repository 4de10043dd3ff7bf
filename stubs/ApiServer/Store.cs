// Stand-in of the product's servers (see Program.cs): the in-memory data and what the routes
// compute from it. Seeded from seed.json; everything the client sends is kept here until reset.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public enum NoteType { Existing, New, Deleted }

public class User
{
    public string Email { get; set; }
    public string Password { get; set; }
    public string FullName { get; set; }
    /// <summary>The TokenResultCode name that refuses this user's sign-in; null signs in.</summary>
    public string Refusal { get; set; }
    /// <summary>Windows time-zone id.</summary>
    public string TimeZone { get; set; }
    /// <summary>Base64 PNG, served under /app/avatars/.</summary>
    public string Avatar { get; set; }
    public string Language { get; set; }
}

public class Note
{
    public long Id { get; set; }
    public Guid InternalId { get; set; }
    public Guid ProjectId { get; set; }
    public string Message { get; set; }
    public string Description { get; set; }
    public double Duration { get; set; }
    public DateTime DateTime { get; set; }
    public bool? IsDefault { get; set; }
    public NoteType Type { get; set; }
    public string Source { get; set; }
    public string ExternalUrl { get; set; }
    public string IconUrl { get; set; }
    public string FaviconPath { get; set; }
}

public class Project
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Desc { get; set; }
    public string Status { get; set; }
    public bool Billable { get; set; }
    public List<Note> Notes { get; set; } = new();
}

public class Activity
{
    public DateTime Date { get; set; }
    public string Data { get; set; }
}

public class PeriodNote
{
    public Guid InternalId { get; set; }
}

/// <summary>One uploaded chunk of a period (the client's PeriodV2), kept by ChunkId.</summary>
public class Period
{
    public Guid Id { get; set; }
    public Guid ChunkId { get; set; }
    public Guid ProjectId { get; set; }
    public PeriodNote Note { get; set; }
    public DateTime DateStart { get; set; }
    public DateTime DateEnd { get; set; }
    public string SessionId { get; set; }
    public double Duration { get; set; }
    public bool IsIdle { get; set; }
    public List<Activity> Activitys { get; set; } = new();
}

/// <summary>A seed period, placed DaysAgo days before the day of the reset, at Start in the user's zone.</summary>
public class SeedPeriod
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public Guid NoteInternalId { get; set; }
    public int DaysAgo { get; set; }
    public string Start { get; set; }
    public int Minutes { get; set; }
}

public class UserBreak
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool Payable { get; set; }
    public bool IsAvailable { get; set; }
    public double UsedDuration { get; set; }
    public double RemainingDurationSeconds { get; set; }
    public int RemainingCount { get; set; }
    public int CountTotal { get; set; }
}

public class BreakPeriod
{
    public Guid Id { get; set; }
    public string BreakId { get; set; }
    public DateTime DateStart { get; set; }
    public DateTime DateEnd { get; set; }
    public string SessionId { get; set; }
    public double Duration { get; set; }
}

public class Notification
{
    public string BaseType { get; set; } = "Regular";
    public string Id { get; set; }
    public string SenderName { get; set; }
    public string SenderAvatarUrl { get; set; }
    public string ReceiverName { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public string TextRaw { get; set; }
    public string CreatedAt { get; set; }
    public bool IsRead { get; set; }
    public string ActionType { get; set; } = "None";
    public string ActionUrlOrDefault { get; set; }
    public string ActionTextOrDefault { get; set; }
    public bool UserSubscribed { get; set; } = true;
}

public class ValidationError
{
    public string PropertyName { get; set; }
    public string ErrorMessage { get; set; }
}

public class Seed
{
    public List<User> Users { get; set; } = new();
    public JsonObject Settings { get; set; } = new();
    public List<Project> Projects { get; set; } = new();
    public List<SeedPeriod> Periods { get; set; } = new();
    public List<UserBreak> Breaks { get; set; } = new();
    public List<Notification> Notifications { get; set; } = new();
}

/// <summary>
/// The server's state. Program.cs lets one request at a time in, so nothing here locks.
/// The periods and breaks belong to the one user who can sign in.
/// </summary>
public class Store
{
    private readonly string _seedPath;
    private readonly JsonSerializerOptions _json;

    public Seed Data { get; private set; }
    public List<Period> Periods { get; } = new();
    public List<BreakPeriod> BreakPeriods { get; } = new();
    /// <summary>Concurrent: the notification socket reads it outside the one-request gate.</summary>
    public System.Collections.Concurrent.ConcurrentDictionary<string, (string Email, DateTime ExpiresUtc)> Tokens { get; } = new();
    /// <summary>Logs, diagnostics and screenshots by their stored path.</summary>
    public Dictionary<string, byte[]> Files { get; } = new();
    /// <summary>Desktop events, USB drives, support requests and alerts, as sent.</summary>
    public List<JsonNode> Received { get; } = new();

    public Store(string seedPath, JsonSerializerOptions json)
    {
        _seedPath = seedPath;
        _json = json;
        Reset();
    }

    /// <summary>Puts every piece of data back to the seed and forgets the tokens.</summary>
    public void Reset()
    {
        Data = JsonSerializer.Deserialize<Seed>(File.ReadAllText(_seedPath), _json);
        Periods.Clear();
        BreakPeriods.Clear();
        Tokens.Clear();
        Files.Clear();
        Received.Clear();
        var user = Data.Users.First(u => u.Refusal == null);
        var tz = Zone(user);
        var today = LocalDay(DateTime.UtcNow, tz);
        foreach (var p in Data.Periods)
        {
            var start = DayStartUtc(today.AddDays(-p.DaysAgo), tz) + TimeSpan.Parse(p.Start);
            Periods.Add(new Period
            {
                Id = p.Id, ChunkId = Guid.NewGuid(), ProjectId = p.ProjectId, Note = new PeriodNote { InternalId = p.NoteInternalId },
                DateStart = start, DateEnd = start.AddMinutes(p.Minutes), SessionId = "seed", Duration = p.Minutes * 60
            });
        }
    }

    public static DateTime Utc(DateTime d) =>
        d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : DateTime.SpecifyKind(d, DateTimeKind.Utc);

    /// <summary>The user's zone; an id this machine doesn't know counts as UTC.</summary>
    public static TimeZoneInfo Zone(User user)
    {
        try { return TimeZoneInfo.FindSystemTimeZoneById(user.TimeZone ?? "UTC"); }
        catch (TimeZoneNotFoundException) { return TimeZoneInfo.Utc; }
    }

    public static DateTime LocalDay(DateTime utc, TimeZoneInfo tz) => TimeZoneInfo.ConvertTimeFromUtc(Utc(utc), tz).Date;

    public static DateTime DayStartUtc(DateTime day, TimeZoneInfo tz) =>
        TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(day.Date, DateTimeKind.Unspecified), tz);

    /// <summary>Monday of the week that holds day.</summary>
    public static DateTime WeekStart(DateTime day) => day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7));

    public static HashSet<Guid> ParseIds(string csv) =>
        (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => Guid.TryParse(s, out var g) ? g : Guid.Empty).Where(g => g != Guid.Empty).ToHashSet();

    /// <summary>The week (Monday first) in the user's zone: each day's periods summed per period Id, and its paid breaks (the ones that count).</summary>
    public object WeeklyPeriods(User user)
    {
        var tz = Zone(user);
        var today = LocalDay(DateTime.UtcNow, tz);
        var days = Enumerable.Range(0, 7).Select(i => WeekStart(today).AddDays(i)).Select(day => new
        {
            DateUtc = DayStartUtc(day, tz),
            IsCurrentDay = day == today,
            Periods = Periods.Where(p => LocalDay(p.DateStart, tz) == day).GroupBy(p => p.Id).Select(g => new
            {
                Id = g.Key,
                g.First().ProjectId,
                NoteId = g.First().Note?.InternalId.ToString(),
                Duration = g.Sum(p => p.Duration)
            }).ToList(),
            Breaks = BreakPeriods.Where(b => LocalDay(b.DateStart, tz) == day && Data.Breaks.Any(x => x.Id == b.BreakId && x.Payable)).Select(b => new { b.Id, b.BreakId, b.Duration }).ToList()
        }).ToList();
        return new { Timezone = user.TimeZone, DailyItems = days };
    }

    /// <summary>Projects with their tasks; Duration is today's seconds, DurationWeekly the week's.</summary>
    public object Projects(User user)
    {
        var tz = Zone(user);
        var today = LocalDay(DateTime.UtcNow, tz);
        var todays = Periods.Where(p => LocalDay(p.DateStart, tz) == today).ToList();
        var weeks = Periods.Where(p => WeekStart(LocalDay(p.DateStart, tz)) == WeekStart(today)).ToList();
        return Data.Projects.Select(p => new
        {
            p.Id, p.Name, p.Desc, p.Status, p.Billable,
            Duration = todays.Where(x => x.ProjectId == p.Id).Sum(x => x.Duration),
            DurationWeekly = weeks.Where(x => x.ProjectId == p.Id).Sum(x => x.Duration),
            Notes = p.Notes.Select(n => new
            {
                n.Id, n.InternalId, ProjectId = p.Id, n.Message, n.Description,
                Duration = todays.Where(x => x.Note?.InternalId == n.InternalId).Sum(x => x.Duration),
                n.DateTime, n.IsDefault, n.Type, n.Source, n.ExternalUrl, n.IconUrl, n.FaviconPath
            }).ToList()
        }).ToList();
    }

    /// <summary>Checks a manual-time request and stores it as a period; returns the validation errors.</summary>
    public List<ValidationError> AddManualTime(User user, string date, string startTime, string endTime, Guid projectId, long noteId)
    {
        var errors = new List<ValidationError>();
        void Error(string property, string message) => errors.Add(new ValidationError { PropertyName = property, ErrorMessage = message });

        var project = Data.Projects.FirstOrDefault(p => p.Id == projectId && projectId != Guid.Empty);
        if (project == null) Error("ProjectId", "Project is required.");
        var note = project?.Notes.FirstOrDefault(n => n.Id == noteId && noteId != 0);
        if (project != null && note == null) Error("NoteId", "Task is required.");
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        if (!DateTime.TryParseExact(date, "yyyy-MM-dd", culture, System.Globalization.DateTimeStyles.None, out var day))
            Error("Date", "Date is not valid.");
        if (!DateTime.TryParseExact(startTime, "H:m", culture, System.Globalization.DateTimeStyles.None, out var start))
            Error("StartTime", "Start time is not valid.");
        if (!DateTime.TryParseExact(endTime, "H:m", culture, System.Globalization.DateTimeStyles.None, out var end))
            Error("EndTime", "End time is not valid.");
        if (errors.Count > 0) return errors;

        var tz = Zone(user);
        var startUtc = DayStartUtc(day, tz) + start.TimeOfDay;
        var endUtc = DayStartUtc(day, tz) + end.TimeOfDay;
        if (day > LocalDay(DateTime.UtcNow, tz) || endUtc > DateTime.UtcNow)
            Error("Date", "You can't add time in the future.");
        else if (start.TimeOfDay >= end.TimeOfDay)
            Error("StartTime", "Start time should be before end time.");
        if (errors.Count > 0) return errors;

        Periods.Add(new Period
        {
            Id = Guid.NewGuid(), ChunkId = Guid.NewGuid(), ProjectId = projectId, Note = new PeriodNote { InternalId = note.InternalId },
            DateStart = startUtc, DateEnd = endUtc, SessionId = "manual", Duration = (endUtc - startUtc).TotalSeconds
        });
        TrackedUntil(note.InternalId, endUtc);
        return errors;
    }

    /// <summary>Applies uploaded tasks: New ones get the next server id (a resent one keeps its own), Deleted ones go.</summary>
    public List<Note> ApplyNotes(List<Note> notes)
    {
        var added = new List<Note>();
        foreach (var n in notes ?? new List<Note>())
        {
            var project = Data.Projects.FirstOrDefault(p => p.Id == n.ProjectId);
            var existing = Data.Projects.SelectMany(p => p.Notes).FirstOrDefault(x => x.InternalId == n.InternalId);
            if (n.Type == NoteType.Deleted)
            {
                foreach (var p in Data.Projects)
                    p.Notes.RemoveAll(x => x.InternalId == n.InternalId || (n.Id != 0 && x.Id == n.Id));
            }
            else if (n.Type == NoteType.New && existing != null)
            {
                added.Add(existing);
            }
            else if (n.Type == NoteType.New && project != null)
            {
                n.Id = Data.Projects.SelectMany(p => p.Notes).Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
                n.Type = NoteType.Existing;
                n.DateTime = n.DateTime == default ? DateTime.UtcNow : Utc(n.DateTime);
                project.Notes.Add(n);
                added.Add(n);
            }
        }
        return added;
    }

    /// <summary>Stores chunks by ChunkId, so a resent chunk replaces its earlier copy.</summary>
    public void UpsertPeriods(List<Period> periods)
    {
        foreach (var p in periods ?? new List<Period>())
        {
            p.DateStart = Utc(p.DateStart);
            p.DateEnd = Utc(p.DateEnd);
            Periods.RemoveAll(x => x.ChunkId == p.ChunkId);
            Periods.Add(p);
            if (p.Note != null) TrackedUntil(p.Note.InternalId, p.DateEnd);
        }
    }

    /// <summary>A task's DateTime is the end of its latest period, so the task tracked last is the latest.</summary>
    private void TrackedUntil(Guid noteInternalId, DateTime end)
    {
        var note = Data.Projects.SelectMany(p => p.Notes).FirstOrDefault(n => n.InternalId == noteInternalId);
        if (note != null && end > note.DateTime) note.DateTime = end;
    }

    /// <summary>Stores a finished break once and takes it off the allowance; false for an unknown break.</summary>
    public bool AddBreak(BreakPeriod period)
    {
        var allowance = Data.Breaks.FirstOrDefault(b => b.Id == period.BreakId);
        if (allowance == null) return false;
        if (BreakPeriods.Any(b => b.Id == period.Id)) return true;
        period.DateStart = Utc(period.DateStart);
        period.DateEnd = Utc(period.DateEnd);
        BreakPeriods.Add(period);
        allowance.UsedDuration += period.Duration;
        allowance.RemainingDurationSeconds = Math.Max(0, allowance.RemainingDurationSeconds - period.Duration);
        allowance.RemainingCount = Math.Max(0, allowance.RemainingCount - 1);
        allowance.IsAvailable = allowance.RemainingCount > 0 && allowance.RemainingDurationSeconds > 0;
        return true;
    }

    /// <summary>
    /// Summary report over the days from..to in the user's zone: per day the time, the idle part and
    /// the share of active activity samples (percent); Total in hours.
    /// </summary>
    public object SummaryReport(User user, DateTime from, DateTime to, string projects, string options)
    {
        var tz = Zone(user);
        var ids = ParseIds(projects);
        var opts = (options ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var periods = Periods.Where(p => ids.Count == 0 || ids.Contains(p.ProjectId)).ToList();
        var days = Enumerable.Range(0, (to.Date - from.Date).Days + 1).Select(i => from.Date.AddDays(i)).ToList();
        var data = days.Select(day =>
        {
            var ofDay = periods.Where(p => LocalDay(p.DateStart, tz) == day).ToList();
            var samples = string.Concat(ofDay.SelectMany(p => p.Activitys ?? new List<Activity>()).Select(a => a.Data));
            return new
            {
                TimeThisDay = TimeSpan.FromSeconds(ofDay.Sum(p => p.Duration)),
                ActivityFlags = samples.Length == 0 ? 0 : Math.Round(100.0 * samples.Count(c => c == '1') / samples.Length),
                DowntimeThisDay = TimeSpan.FromSeconds(ofDay.Where(p => p.IsIdle).Sum(p => p.Duration))
            };
        }).ToList();
        const string format = "MM/dd/yyyy";
        return new
        {
            Dates = days.Select(d => DateTime.SpecifyKind(d, DateTimeKind.Utc)).ToList(),
            ShowSummaryDowntime = opts.Contains("idleTime"),
            DateFormat = format,
            ShowSummaryActivity = opts.Contains("activity"),
            ShowPayRate = false,
            ReportData = new[]
            {
                new
                {
                    UserName = user.FullName, Timezone = user.TimeZone, Data = data,
                    Total = Math.Round(data.Sum(d => d.TimeThisDay.TotalHours), 2), PayRate = (string)null, TotalEarned = (string)null
                }
            },
            DatesStr = days.Select(d => d.ToString(format, System.Globalization.CultureInfo.InvariantCulture)).ToList()
        };
    }

    /// <summary>
    /// Monthly report of the user's worked-time, idle-time or out-of-limit-time (time past the
    /// weekly limit, counted day by day); null for an unknown type.
    /// </summary>
    public object MonthlyReport(User user, int month, int year, string projects, string type)
    {
        var tz = Zone(user);
        var ids = ParseIds(projects);
        var periods = Periods.Where(p => ids.Count == 0 || ids.Contains(p.ProjectId)).ToList();
        var first = new DateTime(year, month, 1);
        var days = Enumerable.Range(0, DateTime.DaysInMonth(year, month)).Select(i => first.AddDays(i)).ToList();
        double SecondsOf(DateTime day, bool idleOnly) =>
            periods.Where(p => LocalDay(p.DateStart, tz) == day && (!idleOnly || p.IsIdle)).Sum(p => p.Duration);

        double seconds;
        switch (type)
        {
            case "worked-time":
                seconds = days.Sum(d => SecondsOf(d, false));
                break;
            case "idle-time":
                seconds = days.Sum(d => SecondsOf(d, true));
                break;
            case "out-of-limit-time":
                var enabled = Data.Settings["WorklimitEnabled"]?.GetValue<bool>() == true;
                var limit = (Data.Settings["Worklimit"]?.GetValue<int>() ?? 0) * 3600.0;
                seconds = !enabled ? 0 : days.Sum(d =>
                {
                    var before = Enumerable.Range(0, (d - WeekStart(d)).Days).Sum(i => SecondsOf(WeekStart(d).AddDays(i), false));
                    var through = before + SecondsOf(d, false);
                    return Math.Max(0, through - limit) - Math.Max(0, before - limit);
                });
                break;
            default:
                return null;
        }
        return new
        {
            SDateUtc = DayStartUtc(first, tz),
            EDateUtc = DayStartUtc(first.AddMonths(1), tz),
            DateFormat = "MM/dd/yyyy",
            Data = new[] { new { UserName = user.FullName, Timezone = user.TimeZone, Time = TimeSpan.FromSeconds(seconds) } }
        };
    }
}
