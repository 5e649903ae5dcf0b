/*
 * Keeps the list of authenticator cards in memory and stores it as encrypted JSON in isolated
 * storage. The constructor hooks the collection so that every change renumbers the cards, then
 * loads saved data, and tries a one-time migration when nothing could be loaded. Loading runs
 * ReadFromUserStorage (read and decrypt), then LoadFromString, which replaces the whole list.
 * Saving serializes, encrypts and writes a temp file, then moves it over the data file. AddCard,
 * InsertCard, RemoveCard and EditCard raise events, and CardViewModel handles each of them by
 * saving the whole list.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using Newtonsoft.Json;

using GALVOTIX.Authenticator.Components; // with Crypto

namespace GALVOTIX.Authenticator.Stores
{
    public class CardStore
    {

        private SettingsStore _settingsStore;
        /// <summary>
        /// Read by the overloads that take no isRoaming argument; when true, the Roaming flag is
        /// added to the isolated storage scope. The constructor loads before any caller can set
        /// this, so that first load reads the non-roaming store.
        /// </summary>
        public bool IsRoaming = false;
        private readonly ObservableCollection<Models.CardModel> _cardlist;
        /// <summary>
        /// Only remembered here; SetReorderMode also pushes the matching visibility to each card.
        /// </summary>
        private bool _reorderMode = false;

        public IEnumerable<Models.CardModel> CardList => _cardlist;
        public event Action<Models.CardModel> CardAdded;
        public event Action<Models.CardModel> CardRemoved;
        public event Action<Models.CardModel> CardEdited;

        /// <summary>
        /// Combined as "cardstore/cardlist.dat" for the data file and "cardstore/cardlist.tmp" for
        /// the file written during a save.
        /// </summary>
        private readonly static string CardStoreFolderName = "cardstore";
        private readonly static string CardListTempName = "cardlist.tmp";
        private readonly static string CardListFileName = "cardlist.dat";

        public CardStore(SettingsStore settingsStore)
        {
            _settingsStore = settingsStore;
            _cardlist = new ObservableCollection<Models.CardModel>();
            // Every add, insert, removal and load renumbers the cards, so an IndexId is a position.
            _cardlist.CollectionChanged += (sender, e) => ResetIndexId();

            bool exists = LoadFromUserStorage();

            // Check if migration should be attempted or if migration was done previously
            if ((exists == false) && (_cardlist.Count == 0) && (DataMigrationHelper.IsMigrationAttempted() == false))
            {
                DataMigrationHelper migrationHelper = new DataMigrationHelper();
                if (migrationHelper.TryMigrateFromPhysicalPath())
                {
                    // Migration was successful, so attempt to load the new card data
                    exists = LoadFromUserStorage();
                }
            }
            else if (DataMigrationHelper.IsMigrationSuccessful() && (_cardlist.Count == 0))
            {
                exists = LoadFromUserStorage();
            }
        }

        /// <summary>
        /// Builds the JSON array by hand from each card's own ToJsonString, passing the card's
        /// position for both arguments; an empty list gives "[]".
        /// </summary>
        public string GetJsonString()
        {
            Models.CardModel[] cards = new Models.CardModel[_cardlist.Count];
            _cardlist.CopyTo(cards, 0);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("[");
            for (int i = 0; i < cards.Length; i++)
            {
                Models.CardModel card = cards[i];
                if (i > 0)
                    sb.Append(",");
                sb.Append(card.ToJsonString(i,i));
            }
            sb.Append("]");
            return sb.ToString();
        }

        public List<Models.CardModel.OTPData> ReadOTPDataListFromJsonString(string jsonStr)
        {
            // Malformed JSON throws here and is not caught in this method; the JSON literal null
            // yields null.
            var otpDatas = JsonConvert.DeserializeObject<List<Models.CardModel.OTPData>>(jsonStr);
            return otpDatas;
        }

        /// <summary>
        /// Turns OTPData entries into cards, then sends them through JSON and LoadFromString so
        /// that imported cards get the same icon, masking and decoding steps as stored ones. The
        /// current list is replaced, and the result is the new count, or -1 if that load fails.
        /// </summary>
        public int ReadOTPDataFromJsonString(string jsonStr)
        {
            ObservableCollection<Models.CardModel> newCardlist = new ObservableCollection<Models.CardModel>();

            List<Models.CardModel.OTPData> otpDatas = ReadOTPDataListFromJsonString(jsonStr);
            for (int i = 0; i < otpDatas.Count; i++)
            {
                Models.CardModel card = Models.CardModel.MakeFromOTPData(otpDatas[i]);
                newCardlist.Add(card);
            }

            // Create a json string of Models.CardModel, not Models.CardModel.OTPData
            string newJsonStr = JsonConvert.SerializeObject(newCardlist);
            // Load cardlist from the new json string
            if (LoadFromString(newJsonStr))
                return _cardlist.Count;
            else
                return -1;
        }


        /// <summary>
        /// Returns false on any exception. Deserialization runs before Clear, so bad JSON leaves
        /// the current list as it was; an exception inside the loop leaves only the cards added so
        /// far.
        /// </summary>
        public bool LoadFromString(string readString)
        {
            bool bRet = false;
            try
            {
                ObservableCollection<Models.CardModel> collection = JsonConvert.DeserializeObject<ObservableCollection<Models.CardModel>>(readString);
                // A null result (JSON null) becomes an empty array, so the list is cleared and
                // true is returned.
                Models.CardModel[] cards = new Models.CardModel[0];
                if (collection != null)
                {
                    cards = new Models.CardModel[collection.Count];
                    collection.CopyTo(cards, 0);
                }
                _cardlist.Clear();
                for (int i = 0; i < cards.Length; i++)
                {
                    Models.CardModel card = cards[i];

                    // The Issuers lookup uses the issuer as stored, before the URL decoding below.
                    if (card.Icon == "icon.png")
                    {
                        card.Icon = Issuers.FindMember(card.Issuer);
                    }

                    // Masked 1 is the masked state that CardViewModel's timer leaves alone.
                    if ((_settingsStore.IsUpgradeFeatures == true) && (_settingsStore.IsMaskedOtpCode == true))
                        card.Masked = 1;

                    // Account and issuer may be stored URL-encoded; decoding here means a value
                    // like "a%40b" shows as "a@b". Only percent sequences are decoded, so a plus
                    // sign in plain text such as "me+tag@example.com" is kept on every load.
                    card.Account = Uri.UnescapeDataString(card.Account ?? "");
                    card.Issuer = Uri.UnescapeDataString(card.Issuer ?? "");

                    // Each Add renumbers IndexIds through CollectionChanged, but no CardAdded is
                    // raised, so loading does not trigger a save.
                    _cardlist.Add(card); // AddCard
                }
                bRet = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return bRet;
        }

        public string ReadFromUserStorage(string password = null)
        {
            return ReadFromUserStorage(IsRoaming, password);
        }

        /// <summary>
        /// Returns the decrypted text, or null when the file is missing or reading or decrypting
        /// throws; the password, null by default, goes straight to Crypto.
        /// </summary>
        public string ReadFromUserStorage(bool isRoaming, string password = null)
        {
            IsolatedStorageScope scope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;
            if (isRoaming)
                scope |= IsolatedStorageScope.Roaming;
            using (IsolatedStorageFile sFile = IsolatedStorageFile.GetStore(scope, null, null))
            {
                if (sFile.FileExists(CardStoreFolderName + "/" + CardListFileName))
                {
                    using (IsolatedStorageFileStream rFileStream = new IsolatedStorageFileStream(CardStoreFolderName + "/" + CardListFileName, FileMode.Open, sFile))
                    {
                        using (StreamReader sr = new StreamReader(rFileStream))
                        {
                            try
                            {
                                // Trim removes the line break that SaveToUserStorage adds with
                                // WriteLine.
                                string readString = sr.ReadToEnd().Trim();
                                Crypto crypto = new Crypto(password);
                                return crypto.AESDecrypt256(readString);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.ToString());
                            }
                        }
                    }
                }
            }
            return null;
        }

        public bool LoadFromUserStorage(string password = null)
        {
            return LoadFromUserStorage(IsRoaming, password);
        }

        public bool LoadFromUserStorage(bool isRoaming, string password = null)
        {
            string readString = ReadFromUserStorage(isRoaming, password);

            // Null or empty text returns false without touching the list.
            if ((readString != null) && (readString.Length > 0))
            {
                return LoadFromString(readString);
            }
            return false;
        }

        public bool SaveToUserStorage(string password = null)
        {
            return SaveToUserStorage(IsRoaming, password);
        }

        /// <summary>
        /// Writes the temp file first and swaps it in only after a successful write, so a failed
        /// serialize or encrypt leaves cardlist.dat unchanged and returns false. Exceptions from
        /// the storage calls outside the try are not caught.
        /// </summary>
        public bool SaveToUserStorage(bool isRoaming, string password = null)
        {
            bool bRet = false;
            IsolatedStorageScope scope = IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly;
            if (isRoaming)
                scope |= IsolatedStorageScope.Roaming;

            using (IsolatedStorageFile sFile = IsolatedStorageFile.GetStore(scope, null, null))
            {
                if (!sFile.DirectoryExists(CardStoreFolderName))
                    sFile.CreateDirectory(CardStoreFolderName);

                // A leftover temp file must be removed because FileMode.CreateNew throws if the
                // file exists.
                if (sFile.FileExists(CardStoreFolderName + "/" + CardListTempName))
                    sFile.DeleteFile(CardStoreFolderName + "/" + CardListTempName);

                using (IsolatedStorageFileStream wFileStream = new IsolatedStorageFileStream(CardStoreFolderName + "/" + CardListTempName, FileMode.CreateNew, sFile))
                {
                    using (StreamWriter sw = new StreamWriter(wFileStream))
                    {
                        try
                        {
                            string serializedString = JsonConvert.SerializeObject(_cardlist);
                            Crypto crypto = new Crypto(password);
                            sw.WriteLine(crypto.AESEncrypt256(serializedString));
                            bRet = true;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                        }
                    }
                }
                // Runs after the writer is disposed, so the temp file is flushed and closed before
                // it is moved.
                if (bRet == true)
                {
                    bRet = false;
                    // True is returned only if the old data file is gone and the move completes.
                    if (sFile.FileExists(CardStoreFolderName + "/" + CardListFileName))
                        sFile.DeleteFile(CardStoreFolderName + "/" + CardListFileName);

                    if (!sFile.FileExists(CardStoreFolderName + "/" + CardListFileName))
                    {
                        sFile.MoveFile(CardStoreFolderName + "/" + CardListTempName, CardStoreFolderName + "/" + CardListFileName);
                        bRet = true;
                    }
                }
            }
            return bRet;
        }

        public bool GetReorderMode()
        {
            return _reorderMode;
        }

        public void SetReorderMode(bool reorderMode)
        {
            _reorderMode = reorderMode;

            CardList.ForEach(card =>
            {
                card.ReorderVisibility = reorderMode ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Because IndexIds are positions, id n is the card at index n; unknown ids give null.
        /// </summary>
        public Models.CardModel FindByIndexId(int indexId)
        {
            return CardList.FirstOrDefault(card => card.IndexId == indexId);
        }

        /// <summary>
        /// toIndex is read before the removal shifts positions. With A,B,C,D, moving A onto C
        /// removes A to give B,C,D, then inserts at 2 to give B,C,A,D; moving D onto B gives
        /// A,D,B,C. A card not in the list is not moved, a null toCard throws, and a move raises
        /// CardRemoved and then CardAdded.
        /// </summary>
        public void MoveCard(Models.CardModel fromCard, Models.CardModel toCard)
        {
            int toIndex = toCard.IndexId;
            if (RemoveCard(fromCard))
            {
                InsertCard(fromCard, toIndex);
            }
        }

        /// <summary>
        /// Numbers cards from 0 in list order.
        /// </summary>
        public void ResetIndexId()
        {
            int index = 0;
            _cardlist.ForEach(card =>
            {
                card.IndexId = index++;
            });
        }

        /// <summary>
        /// Masking matches LoadFromString. The event fires after the collection change, so handlers
        /// see IndexIds already renumbered.
        /// </summary>
        public void AddCard(Models.CardModel card)
        {
            if ((_settingsStore.IsUpgradeFeatures == true) && (_settingsStore.IsMaskedOtpCode == true))
                card.Masked = 1;

            _cardlist.Add(card);
            CardAdded?.Invoke(card);
        }

        public void InsertCard(Models.CardModel card, int index)
        {
            if ((_settingsStore.IsUpgradeFeatures == true) && (_settingsStore.IsMaskedOtpCode == true))
                card.Masked = 1;

            // index must be from 0 to Count, otherwise Insert throws.
            _cardlist.Insert(index, card);
            CardAdded?.Invoke(card);
        }

        /// <summary>
        /// Returns false and raises nothing when the card is not in the list.
        /// </summary>
        public bool RemoveCard(Models.CardModel card)
        {
            if (_cardlist.Remove(card))
            {
                CardRemoved?.Invoke(card);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes nothing on the card itself; callers edit it first, and this only raises
        /// CardEdited when the card is in the list.
        /// </summary>
        public bool EditCard(Models.CardModel card)
        {
            if (_cardlist.Contains(card))
            {
                CardEdited?.Invoke(card);
                return true;
            }
            return false;
        }
    }
}
