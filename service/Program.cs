using Privobex.DbUpdater;

// The program that starts the core: `AlreFen run [--mode=...]` runs the service part;
// `AlreFen inedosql update <scripts.zip> --platform=pgsql --connection-string=<cs>` installs the schema
// (EmbeddedDatabaseMan.ExecuteChangeScriptsAsync runs the program with these arguments).
if (args.Length > 0 && args[0] == "inedosql")
    return await ChangeScriptUpdater.RunCommandLineAsync(args[1..]);

Console.Error.WriteLine("Usage: AlreFen inedosql update <SqlScriptsPostgres.zip> --platform=pgsql --connection-string=<cs>");
return 2;
