// The REDCap stand-in: dotnet run --project stubs/RedCap -- --urls http://127.0.0.1:PORT --token TOKEN
RedCap.RedCapServer.Create(args).App.Run();
