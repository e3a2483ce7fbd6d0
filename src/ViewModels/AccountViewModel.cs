/*
 * Keeps the followed accounts shown in Players in step with the local SQLite database
 * (App.Database) and a remote server. On construction it reads the followed players and their
 * clans into Players, and it listens for accounts added from AccountAddPage. The load command
 * sends every followed tag to the server in one request. It writes each returned player's fields,
 * clan members, cards and chests back to the database, then rebuilds Players from it. The remove
 * command deletes one followed account and sends "ChangeAccount" with the account to show next,
 * while IsBusy stops two syncs from running at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ClashRoyaleToolkit.Models;
using ClashRoyaleToolkit.Views;
using System.Net.Http;
using Newtonsoft.Json;

namespace ClashRoyaleToolkit.ViewModels
{
    public class AccountViewModel : BaseViewModel
    {
        /// <summary>
        /// Ordered by trophies after each LoadAccount; AddAccount appends at the end, so that order
        /// holds only until the next load.
        /// </summary>
        public ObservableCollection<Player> Players { get; set; }

        public Command LoadPlayerCommand { get; set; }
        public Command RemovePlayerCommand { get; set; }
        public AccountViewModel()
        {
            // Created first because both LoadAccount and the AddAccount subscription write into
            // it.
            Players = new ObservableCollection<Player>();
            try
            {
                // The returned task isn't awaited, so Players fills in after the constructor
                // returns, and database errors in it are caught and logged inside LoadAccount
                // rather than by the catch below.
                LoadAccount();
                LoadPlayerCommand = new Command(ExecuteLoadPlayerAllCommand);
                RemovePlayerCommand = new Command<string>(ExecuteRemovePlayerCommand);

                // Each "AddAccount" message from an AccountAddPage carries the Player to add, with
                // this view model as the subscriber.
                MessagingCenter.Subscribe<AccountAddPage, Player>(this, "AddAccount", (sender, player) =>
                {
                    AddAccount(player);
                }
                );
            }
            catch (Exception ex)
            {
                // A failure here shows an alert and is reported to App Center under the key
                // AccountVmConstruct, but the object is still created.
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", Constant.GetMessage(ex), "Ok");
                var properties = new Dictionary<string, string> { { "AccountVmConstruct", Constant.GetMessage(ex) } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Reads only rows with is_current set, meaning followed accounts, highest trophies first;
        /// rows stored only as clan members stay out. Each player with a clan tag gets its Clan row
        /// attached, or null when no row matches, before Constant.Load fills Players from the
        /// result.
        /// </summary>
        async Task LoadAccount()
        {
            try
            {
                var db = App.Database;
                var result = await db.Table<Player>().Where(p => p.is_current == true).OrderByDescending(t => t.trophies).ToListAsync();
                foreach (var item in result)
                    if (!string.IsNullOrEmpty(item.clan_tag))
                        item.clan = await db.Table<Clan>().Where(t => t.tag == item.clan_tag).FirstOrDefaultAsync();

                Constant.Load<Player>(Players, result);
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "LoadAccount", Constant.GetMessage(ex) } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Changes Players only, not the database. A player with the same tag is removed first, so
        /// a re-added account appears once, at the end. When it becomes the only entry, it is sent
        /// as the active account and LastUpdate is stamped. For example, adding X to an empty list
        /// gives Count 1 and sends the message, while adding Y next leaves the active account
        /// unchanged.
        /// </summary>
        void AddAccount(Player player)
        {
            try
            {
                var existing = Players.Where(p => p.tag == player.tag).FirstOrDefault();
                if (existing != null)
                    Players.Remove(existing);

                Players.Add(player);
                if (Players.Count == 1)
                {
                    MessagingCenter.Send("AccountPage", "ChangeAccount", player);
                    Constant.LastUpdate = DateTime.Now.ToString();
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "VmAddAccount", Constant.GetMessage(ex) } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
        }
        async void ExecuteLoadPlayerAllCommand()
        {
            // A second tap while a sync runs returns at once; the check and the set below happen
            // before the first await, so they can't interleave.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                string tags = "";

                // Tags A and B give "A,B," and TrimEnd turns that into "A,B". An empty Players
                // gives "", and then no request is sent.
                Players.Select(p => p.tag).ToList().ForEach(p =>
                {
                    tags = tags + p + ",";
                });

                tags = tags.TrimEnd(',');

                if (!string.IsNullOrEmpty(tags))
                {
                    var handler = new HttpClientHandler()
                    {
                        AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
                    };

                    var httpClient = new HttpClient(handler);
                    httpClient.DefaultRequestHeaders.Add("Accept", "application/json");

                    // The whole list is escaped as one path segment, so the commas are sent as
                    // %2C; the response body is a JSON array of players.
                    var response = await httpClient.GetAsync(new Uri($"{Constant.serverUri}/{Uri.EscapeDataString(tags)}/all"));

                    if (response.IsSuccessStatusCode)
                    {
                        var players = JsonConvert.DeserializeObject<List<Player>>(await response.Content.ReadAsStringAsync());

                        var db = App.Database;
                        foreach (var item in players)
                        {
                            // FirstAsync looks up the local row with the same tag, so each
                            // returned player must already be stored.
                            var curPlayer = await db.Table<Player>().FirstAsync(p => p.tag == item.tag);

                            curPlayer.name = item.name;
                            curPlayer.role = item.role;
                            // Forced to true so the row stays a followed account even if it was
                            // stored before as someone's clan member.
                            curPlayer.is_current = true;
                            curPlayer.trophies = item.trophies;
                            curPlayer.clan_tag = item.clan_tag;

                            await db.UpdateAsync(curPlayer);

                            if (item.clan != null)
                            {
                                curPlayer.clan_tag = item.clan.tag;

                                await db.UpdateAsync(curPlayer);

                                // A missing clan is inserted with only its tag and name; an
                                // existing Clan row is left as it is.
                                var clan = await db.Table<Clan>().FirstOrDefaultAsync(c => c.tag == item.clan.tag);

                                if (clan == null)
                                {
                                    clan = new Clan() { tag = item.clan.tag, name = item.clan.name };
                                    await db.InsertAsync(clan);
                                }

                                //member delete
                                List<string> newMember = item.clan.memberList.Select(m => m.tag).ToList();
                                // Clan members are all rows sharing this clan tag, and followed
                                // accounts are among them. A followed account missing from the
                                // server's member list is kept; its own sync moves it to its clan.
                                List<Player> curMemberList = await db.Table<Player>().Where(p => p.clan_tag == curPlayer.clan_tag).ToListAsync();
                                // Drops stored members that the server no longer lists, unless
                                // they are followed accounts.
                                var delMembers = curMemberList.Where(m => !newMember.Contains(m.tag) && !m.is_current).ToList();
                                if (delMembers.Count > 0)
                                    foreach (var del in delMembers)
                                        await db.Table<Player>().DeleteAsync(d => d.tag == del.tag);

                                //member
                                foreach (var member in item.clan.memberList)
                                {
                                    // Looked up in the list read before the deletions, so members
                                    // already stored under this clan tag skip the insert.
                                    var curMember = curMemberList.Where(m => m.tag == member.tag).FirstOrDefault();
                                    if (curMember == null)
                                    {
                                        // A member stored under another clan keeps its row and
                                        // moves to this clan; a new one is inserted first. Both are
                                        // then filled by the shared update below, so new and
                                        // existing members get the same fields.
                                        curMember = await db.Table<Player>().FirstOrDefaultAsync(m => m.tag == member.tag) ?? new Player() { tag = member.tag };
                                        curMember.clan_tag = curPlayer.clan_tag;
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

                            // Cards are matched by name within this player's tag. A new card is
                            // inserted first so that the UPDATE below, keyed on tag and name, has
                            // a row to change.
                            var curCards = await db.Table<PlayerCard>().Where(p => p.tag == curPlayer.tag).ToListAsync();
                            foreach (var card in item.cards)
                            {
                                var curCard = curCards.Where(c => c.name == card.name).FirstOrDefault();
                                if (curCard == null)
                                {
                                    curCard = new PlayerCard() { tag = curPlayer.tag, name = card.name };
                                    await db.InsertAsync(curCard);
                                }

                                curCard.level = card.level;
                                curCard.count = card.count;

                                await db.ExecuteAsync("UPDATE player_card SET level=?,count=? WHERE tag=? AND name=?", card.level, card.count, curPlayer.tag, card.name);
                            }

                            // Fourteen blank chest slots with a null index are created on a
                            // player's first sync, then read back so the loop below works on the
                            // stored rows.
                            var curChests = await db.Table<Chest>().Where(c => c.tag == curPlayer.tag).ToListAsync();

                            if (curChests.Count == 0)
                            {
                                for (var i = 0; i < 14; i++)
                                {
                                    Chest chest = new Chest() { tag = curPlayer.tag, name = "", nameLower = "", index = null };
                                    await db.InsertAsync(chest);
                                }
                                curChests = await db.Table<Chest>().Where(c => c.tag == curPlayer.tag).ToListAsync();
                            }

                            // Slots are filled by position from the server's chest list, and extra
                            // slots are blanked with index -1. For example, with 14 slots and 9
                            // chests returned, slots 0 to 8 get chests and slots 9 to 13 are
                            // cleared. Chests beyond the slot count are ignored.
                            for (var i = 0; i < curChests.Count; i++)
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
                        // Players is rebuilt from the database after every write, so it shows the
                        // new fields, clans and order. LastUpdate is stamped only after a success
                        // status.
                        await LoadAccount();
                        Constant.LastUpdate = DateTime.Now.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the sync shows an alert and is logged under LoadPlayerAll;
                // the finally block then clears IsBusy so a later sync can run.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", Constant.GetMessage(ex), "Ok");
                var properties = new Dictionary<string, string> { { "LoadPlayerAll", Constant.GetMessage(ex) } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Does nothing unless the user confirms and the tag is in Players. Only the Player row is
        /// deleted; its cards, chests and clan rows stay. The first remaining account is then sent
        /// as the active one, or an empty Player when none are left.
        /// </summary>
        async void ExecuteRemovePlayerCommand(string tag)
        {
            try
            {
                var result = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Remove", "Are you sure?", "Yes", "Cancel");
                if (result)
                {
                    var player = Players.Where(l => l.tag == tag).FirstOrDefault();
                    if (player != null)
                    {
                        var db = App.Database;
                        var curPlayer = await db.Table<Player>().Where(l => l.tag == tag).FirstOrDefaultAsync();
                        if (curPlayer != null)
                            await db.DeleteAsync(curPlayer);

                        Players.Remove(player);

                        if (Players.Count > 0)
                            MessagingCenter.Send("AccountPage", "ChangeAccount", Players[0]);
                        else
                            MessagingCenter.Send("AccountPage", "ChangeAccount", new Player());
                    }
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "RemoveAccount", Constant.GetMessage(ex) } };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
        }
    }
}
