// Stand-in for the app's toolkit server, which can't be had here. It serves GET /{tags}/all from
// a data file of made-up players (players.json beside it, or the file given with --data), read
// again on every request. Bind it to 127.0.0.1 with --urls.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Server
{
    public static class ToolkitServer
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var dataFile = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "players.json");
            app.MapGet("/{tags}/all", (string tags) => Results.Text(Players(JsonNode.Parse(File.ReadAllText(dataFile)), tags).ToJsonString(), "application/json"));
            return app;
        }

        /// <summary>
        /// The known players among the comma-separated tags, each with its clan and the clan's
        /// members; unknown tags are left out.
        /// </summary>
        static JsonArray Players(JsonNode data, string tags)
        {
            var players = data["players"].AsArray();
            var result = new JsonArray();
            foreach (var tag in tags.Split(',').Select(t => "#" + t.Trim().ToUpperInvariant().TrimStart('#')))
            {
                var player = players.FirstOrDefault(p => (string)p["tag"] == tag);
                if (player == null)
                    continue;
                var answer = Pick(player, "tag", "name", "role", "trophies", "clan_tag");
                answer["cards"] = player["cards"]?.DeepClone() ?? new JsonArray();
                answer["chests"] = player["chests"]?.DeepClone() ?? new JsonArray();
                var clan = data["clans"].AsArray().FirstOrDefault(c => (string)c["tag"] == (string)player["clan_tag"]);
                if (clan != null)
                {
                    answer["clan"] = Pick(clan, "tag", "name");
                    answer["clan"]["memberList"] = new JsonArray(players.Where(m => (string)m["clan_tag"] == (string)clan["tag"])
                        .Select(m => (JsonNode)Pick(m, "tag", "name", "role", "trophies", "donations", "donationsReceived")).ToArray());
                }
                result.Add(answer);
            }
            return result;
        }

        static JsonObject Pick(JsonNode node, params string[] names)
        {
            var picked = new JsonObject();
            foreach (var name in names)
                picked[name] = node[name]?.DeepClone();
            return picked;
        }
    }
}
