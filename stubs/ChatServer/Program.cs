// Chat server stand-in: `dotnet run --project stubs/ChatServer -- --urls http://127.0.0.1:5080`.
var app = ChatServer.ChatServerHost.Create(args);
app.Run();
