// Stand-in for the AGV dispatch service, which commands the unmanned forklifts and is not rebuilt
// here. It listens on 127.0.0.1:5080, checks the appkey, timestamp and sign headers the way
// AGVjob.SendAgvTask signs them, prints each task it gets, and answers {"code":200,...} when the
// sign matches and every detail has an fmLoc and a toLoc, else another code with the reason.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

WebApplication app = WebApplication.Create(args);

app.MapPost("/api/agv/taskPend", async (HttpRequest request) =>
{
    string timestamp = request.Headers["timestamp"];
    string appsign = Md5("appsalt=<APP_SALT>&appkey=<APP_KEY>");
    string sign = Md5($"{appsign}&appsecret=<APP_SECRET>&timestamp={timestamp}&uniquestr={timestamp}");
    if (request.Headers["appkey"] != "<APP_KEY>" || request.Headers["sign"] != sign)
    {
        return Results.Json(new { code = 401, message = "appkey or sign does not match" });
    }
    JsonNode body = await JsonNode.ParseAsync(request.Body);
    foreach (JsonNode detail in body["data"]["detail"].AsArray())
    {
        Console.WriteLine($"task {detail["taskNo"]}: {detail["fmLoc"]} -> {detail["toLoc"]}");
        if (string.IsNullOrEmpty((string)detail["fmLoc"]) || string.IsNullOrEmpty((string)detail["toLoc"]))
        {
            return Results.Json(new { code = 400, message = $"task {detail["taskNo"]} has no fmLoc or toLoc" });
        }
    }
    return Results.Json(new { code = 200, message = "accepted" });
});

app.Run("http://127.0.0.1:5080");

static string Md5(string text)
{
    return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
}
