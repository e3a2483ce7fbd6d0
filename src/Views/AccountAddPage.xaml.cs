/*
 * Lets the user enter a player tag, fetches that player's data from the server as a JSON list, and
 * merges it into the local SQLite database before closing the modal page. The save handler takes
 * each returned player through fixed stages in order: the player row, then its clan and roster,
 * then its cards, then its chest slots. Each stage reads the stored rows first, then inserts or
 * updates them. IsBusy is shared by both handlers, so the page cannot be popped while a save runs.
 * On success the last merged player is broadcast through MessagingCenter under "AddAccount".
 */
using ClashRoyaleToolkit.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ClashRoyaleToolkit.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountAddPage : ContentPage
    {
        public AccountAddPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ignored while a save is running, because the save handler pops the page itself when it
        /// finishes.
        /// </summary>
        async void btnBack_Clicked(object sender, EventArgs e)
        {
            if (IsBusy) { return; }
            await Navigation.PopModalAsync();
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The indicator is shown by giving it a height and is hidden in the finally block.
                // That block also runs on the early returns below, so the button is re-enabled on
                // every exit path.
                busyindicator.HeightRequest = 50;
                IsBusy = true;
                btnSave.IsEnabled = false;
                string playerTag = this.playerTag.Text;
                if (string.IsNullOrEmpty(playerTag)) { await DisplayAlert("Error", "Invalid Player Tag", "Ok"); return; }
                Player player = null;
                var client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                // The tag is URL-escaped so any reserved character it contains stays inside one
                // path segment. A non-success status skips the whole merge and leaves player null,
                // which is reported as not found below.
                var response = await client.GetAsync(new Uri($"{Constant.serverUri}/{Uri.EscapeDataString(playerTag)}/all"));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<List<Player>>(content);

                    var db = App.Database;
                    // If several players come back, each one is merged in turn, and player ends up
                    // as the last one, which is the one broadcast.
                    foreach (Player item in result)
                    {
                        player = item;
                        // playerTag is switched to the tag the server returned, so every later
                        // query for this item filters on that tag rather than on what the user
                        // typed.
                        playerTag = item.tag;
                        var curPlayer = await db.Table<Player>().FirstOrDefaultAsync(x => x.tag == playerTag);
                        if (curPlayer == null)
                        {
                            curPlayer = new Player()
                            {
                                tag = item.tag,
                            };
                            // A new row is inserted holding only the tag and is then filled by the
                            // update below, so new and existing players share one update path.
                            await db.InsertOrReplaceAsync(curPlayer);
                        }
                        curPlayer.name = item.name;
                        curPlayer.role = item.role;
                        // is_current marks the row as a followed account, which the clan pruning
                        // below never deletes.
                        curPlayer.is_current = true;
                        curPlayer.trophies = item.trophies;
                        curPlayer.clan_tag = item.clan_tag;
                        await db.UpdateAsync(curPlayer);
                        if (item.clan != null)
                        {
                            var clanTag = item.clan.tag;
                            // The nested clan's tag overrides the top-level clan_tag, both in the
                            // stored row and in the object that is broadcast.
                            player.clan_tag = curPlayer.clan_tag = clanTag;
                            await db.UpdateAsync(curPlayer);

                            var clan = await db.Table<Clan>().FirstOrDefaultAsync(p => p.tag == clanTag);
                            if (clan == null)
                            {
                                clan = new Clan()
                                {
                                    tag = clanTag,
                                    name = item.clan.name
                                };
                                await db.InsertOrReplaceAsync(clan);
                            }

                            var newMember = item.clan.memberList.Select(m => m.tag).ToList();
                            // This snapshot is taken before any deletion. Members deleted next are
                            // absent from the fetched list, so the lookups below never match them.
                            var curMemberList = await db.Table<Player>().Where(p => p.clan_tag == clanTag).ToListAsync();
                            // Stored players under this clan tag who are missing from the fetched
                            // member list are deleted, except followed accounts, which their own
                            // save or refresh moves to their clan.
                            var remMemberList = curMemberList.Where(m => !newMember.Contains(m.tag) && !m.is_current).ToList();
                            if (remMemberList.Count > 0)
                            {
                                foreach (var d in remMemberList)
                                    await db.DeleteAsync(d);
                            }

                            foreach (var member in item.clan.memberList)
                            {
                                var curMember = curMemberList.Where(m => m.tag == member.tag).FirstOrDefault();
                                if (curMember == null)
                                {
                                    // A member stored under another clan keeps its row and moves
                                    // to this clan.
                                    curMember = await db.Table<Player>().FirstOrDefaultAsync(m => m.tag == member.tag) ?? new Player()
                                    {
                                        tag = member.tag,
                                    };
                                    // clan_tag is set only here because members found in the
                                    // snapshot already carry this clan's tag.
                                    curMember.clan_tag = clanTag;
                                    await db.InsertOrReplaceAsync(curMember);
                                }
                                curMember.name = member.name;
                                curMember.role = member.role;
                                curMember.trophies = member.trophies;
                                curMember.donations = member.donations;
                                curMember.donations_received = member.donationsReceived;

                                await db.UpdateAsync(curMember);
                            }
                        }

                        // Cards are matched by name within this player's stored cards. Stored
                        // cards missing from the fetched list are left untouched.
                        var curCards = await db.Table<PlayerCard>().Where(p => p.tag == playerTag).ToListAsync();
                        foreach (var card in item.cards)
                        {
                            var entity = curCards.Where(c => c.name == card.name).FirstOrDefault();
                            if (entity == null)
                            {
                                entity = new PlayerCard()
                                {
                                    tag = playerTag,
                                    name = card.name,
                                };
                                await db.InsertOrReplaceAsync(entity);
                            }
                            entity.level = card.level;
                            entity.count = card.count;
                            // The raw UPDATE writes level and count to the row matched by tag and
                            // name, so the assignments to entity above only change the in-memory
                            // copy.
                            await db.ExecuteAsync("UPDATE player_card SET level=?,count=? WHERE tag=? AND name=?", card.level, card.count, playerTag, card.name);
                        }
                        var curChests = await db.Table<Chest>().Where(c => c.tag == playerTag).ToListAsync();
                        // The first save for a tag seeds 14 blank chest rows with a null index,
                        // then reloads them so the loop below can update them.
                        if (curChests.Count == 0)
                        {
                            for (var i=0; i<14; i++)
                            {
                                var entity = new Chest()
                                {
                                    tag = playerTag,
                                    name = "",
                                    nameLower = "",
                                    index = null
                                };
                                await db.InsertAsync(entity);
                            }
                            curChests = await db.Table<Chest>().Where(c => c.tag == playerTag).ToListAsync();
                        }
                        // Fetched chests fill the stored slots by position. For example, with 10
                        // fetched chests, slots 0 to 9 take their name and index, and slots 10 to
                        // 13 are blanked with index -1. Fetched chests beyond the stored slot
                        // count are dropped.
                        for (var i=0; i<curChests.Count; i++)
                        {
                            var curChest = curChests[i];
                            if (i < item.chests.Count)
                            {
                                var chest = item.chests[i];
                                curChest.name = chest.name;
                                curChest.nameLower = chest.nameLower;
                                curChest.index = chest.index;
                            }
                            else
                            {
                                curChest.name = "";
                                curChest.nameLower = "";
                                curChest.index = -1;
                            }
                            await db.UpdateAsync(curChest);
                        }
                    }
                }
                // Reached both when the request failed and when the server returned an empty list.
                if (player == null) { await DisplayAlert("Error", "Player Not Found", "Ok"); return; }

                // Subscribers to "AddAccount" from this page type receive the last merged player
                // before the modal page closes.
                MessagingCenter.Send<AccountAddPage, Player>(this, "AddAccount", player);
                await Navigation.PopModalAsync();
                player = null;
            }
            catch (Exception ex)
            {
                // A network, JSON or database failure is shown to the user and reported to App
                // Center with its message under the AddAccount key. Rows already written by
                // earlier stages stay in the database.
                await DisplayAlert("Error", Constant.GetMessage(ex), "Ok");
                var dic = new Dictionary<string, string> { { "AddAccount", "AddAccount: " + Constant.GetMessage(ex) } };
                Crashes.TrackError(ex, dic);
            }
            finally
            {
                btnSave.IsEnabled = true;
                IsBusy = false;
                busyindicator.HeightRequest = 0;
            }
        }
    }
}
