using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;
using Microsoft.Data.Sqlite;

namespace Galnovex.Tests.Infrastructure;

/// <summary>
/// The shipped schema donor (<c>schema/schema-donor.sqlite</c> beside the app) against the SQL it is
/// made from, and the fresh install that copies it.
/// </summary>
[Collection(StoreTestsCollection.Name)]
public sealed class SchemaDonorTests
{
    /// <summary>
    /// Shipped files are resolved against the test output folder, so the build must copy the schema
    /// folder there; the first test's opening assert reports when it does not.
    /// </summary>
    private static string Shipped(string file) => Path.Combine(AppContext.BaseDirectory, "schema", file);

    /// <summary>One line per table column and per index, sorted: what the stores' SQL relies on.</summary>
    private static List<string> Describe(SqliteConnection c)
    {
        var lines = new List<string>();
        using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT 'column ' || m.name || '.' || p.name || ' ' || p.type || ' notnull=' || p."notnull"
                   || ' default=' || COALESCE(p.dflt_value, 'NULL') || ' pk=' || p.pk
            FROM sqlite_master m JOIN pragma_table_info(m.name) p
            WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite_%'
            UNION ALL
            SELECT 'index ' || l.name || ' on ' || m.name || ' unique=' || l."unique" || ' origin=' || l.origin
                   || ' (' || (SELECT group_concat(i.name, ',') FROM pragma_index_info(l.name) i) || ')'
            FROM sqlite_master m JOIN pragma_index_list(m.name) l
            WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite_%';
            """;
        using var r = cmd.ExecuteReader();
        while (r.Read()) lines.Add(r.GetString(0));
        // Ordinal sorting removes any dependence on catalog order, so two databases with the same
        // schema give equal lists.
        lines.Sort(StringComparer.Ordinal);
        return lines;
    }

    private static List<string> Describe(string path)
    {
        // Read-only with pooling off, so the file is not changed and no pooled handle stays open
        // on it after dispose.
        using var c = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false,
        }.ToString());
        c.Open();
        return Describe(c);
    }

    [Fact]
    public void Shipped_donor_matches_the_schema_sql()
    {
        Assert.True(File.Exists(Shipped("schema-donor.sqlite")), "donor not copied to the output");
        using var fromSql = new SqliteConnection("Data Source=:memory:");
        fromSql.Open();
        using (var cmd = fromSql.CreateCommand())
        {
            // The whole script runs as one command; Microsoft.Data.Sqlite executes each statement
            // in the text in turn.
            cmd.CommandText = File.ReadAllText(Shipped("schema.sql"));
            cmd.ExecuteNonQuery();
        }

        var expected = Describe(fromSql);
        // Guards against a pass with nothing compared: if schema.sql created no tables, both lists
        // would be empty and equal.
        Assert.Contains(expected, l => l.StartsWith("column users.email ", StringComparison.Ordinal));
        Assert.Equal(expected, Describe(Shipped("schema-donor.sqlite")));
    }

    [Fact]
    public async Task Fresh_install_creates_the_database_from_the_shipped_donor()
    {
        // register: false stops after the bootstrap steps, so no account is created.
        await using var app = await FreshInstall.StartAsync(register: false);

        var paths = app.Paths;
        Assert.True(paths.DatabaseExists);
        Assert.StartsWith(app.Root, paths.DatabasePath, StringComparison.Ordinal);
        var database = Describe(paths.DatabasePath);
        // Except keeps what the donor has and the installed database lacks; an empty result means
        // the install holds at least the donor's schema, with extra items allowed.
        Assert.Empty(Describe(Shipped("schema-donor.sqlite")).Except(database));
        // Only the placeholder account is left; no one is registered yet.
        Assert.False(await app.Get<IAuthStore>().HasRegisteredUsersAsync());
    }

    [Fact]
    public async Task Account_registers_and_logs_in_on_a_fresh_install()
    {
        await using var app = await FreshInstall.StartAsync();
        var auth = app.Get<IAuthStore>();
        Assert.True(await auth.HasRegisteredUsersAsync());
        // Finding the account by its e-mail must return the id StartAsync stored after
        // registering.
        Assert.Equal(app.UserId, (await auth.FindByEmailAsync("ana@example.com"))?.Id);

        var login = app.Get<LoginUser>();
        // An upper-case, space-padded e-mail still logs in, so login matches e-mails ignoring case
        // and surrounding spaces.
        var (ok, error, userId, _) = await login.ExecuteAsync("ANA@example.com ", "secreta123", remember: false);
        Assert.True(ok, error);
        Assert.Equal(app.UserId, userId);
        Assert.False((await login.ExecuteAsync("ana@example.com", "otra-clave", remember: false)).ok);
        // The e-mail is taken: a second account with it is refused.
        Assert.False((await app.Get<RegisterUser>().ExecuteAsync("Otra", "ana@example.com", "secreta123", "secreta123")).ok);
        // Fails if any step logged an exception or an error through FreshInstall's logger.
        app.AssertNoFaults();
    }
}
