using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using GALVOTIX.Authenticator.Components;
using Newtonsoft.Json;

namespace GALVOTIX.Authenticator.Models
{
    /// <summary>
    /// One credential card. CardStore saves and loads the list of cards with Newtonsoft as they
    /// are; a backup keeps each card as an OTPData.
    /// </summary>
    public class CardModel : INotifyPropertyChanged
    {
        /// <summary>
        /// What a backup keeps of a card, enough to rebuild it.
        /// </summary>
        public class OTPData
        {
            public int Id { get; set; }
            public int IndexId { get; set; }
            public string Issuer { get; set; } = "";
            public string Account { get; set; } = "";
            public string Secret { get; set; } = "";
            public string Icon { get; set; } = "galvotix";
            public string Mode { get; set; } = "totp";
            public string Algorithm { get; set; } = "SHA-1";
            public int Digits { get; set; } = 6;
            public int Period { get; set; } = 30;
            public int Counter { get; set; }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private int _indexId;
        private string _issuer = "";
        private string _account = "";
        private string _mode = "";
        private int _counter;
        private int _masked;
        private int _copied;
        private string _code = "";
        private Visibility _totpVisibility;
        private Visibility _hotpVisibility;
        private Visibility _reorderVisibility = Visibility.Collapsed;

        public CardModel()
        {
            Mode = "totp";
        }

        /// <summary>
        /// The card's position in the list; CardStore keeps it so.
        /// </summary>
        public int IndexId { get => _indexId; set => SetField(ref _indexId, value); }
        public string Issuer { get => _issuer; set => SetField(ref _issuer, value); }
        public string Account { get => _account; set => SetField(ref _account, value); }
        /// <summary>
        /// Base32.
        /// </summary>
        public string Secret { get; set; } = "";
        /// <summary>
        /// An Issuers member name, an Issuers/ path or a Base64 image.
        /// </summary>
        public string Icon { get; set; } = "galvotix";

        /// <summary>
        /// "totp" or "hotp"; setting it shows the controls of that mode, TOTP's for any other value.
        /// </summary>
        public string Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                TotpVisibility = value == "hotp" ? Visibility.Collapsed : Visibility.Visible;
                HotpVisibility = value == "hotp" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// "SHA-1", "SHA-256" or "SHA-512".
        /// </summary>
        public string Algorithm { get; set; } = "SHA-1";
        public int Digits { get; set; } = 6;
        public int Period { get; set; } = 30;
        public int Counter { get => _counter; set => SetField(ref _counter, value); }

        /// <summary>
        /// 0 shown, 1 masked, 2 to 10 revealed by a click for that many more seconds. Not saved:
        /// CardStore masks the cards it loads while masking is on.
        /// </summary>
        [JsonIgnore]
        public int Masked
        {
            get => _masked;
            set
            {
                _masked = value;
                OnPropertyChanged(nameof(OtpCode));
            }
        }

        /// <summary>
        /// Seconds left to show "Copied" after a copy of the code; CardView sets it and
        /// CardViewModel counts it down. Not saved.
        /// </summary>
        [JsonIgnore]
        public int Copied { get => _copied; set => SetField(ref _copied, value); }

        /// <summary>
        /// The code from the last UpdateOtpCode, or a mask of its length while Masked is 1.
        /// </summary>
        public string OtpCode => Masked == 1 ? new string('*', Digits) : _code;

        public Visibility TotpVisibility { get => _totpVisibility; set => SetField(ref _totpVisibility, value); }
        public Visibility HotpVisibility { get => _hotpVisibility; set => SetField(ref _hotpVisibility, value); }
        /// <summary>
        /// Collapsed unless the list is in reorder mode; not saved.
        /// </summary>
        [JsonIgnore]
        public Visibility ReorderVisibility { get => _reorderVisibility; set => SetField(ref _reorderVisibility, value); }

        /// <summary>
        /// A copy of card, or a new card with the defaults when it is null.
        /// </summary>
        public static CardModel NewFrom(CardModel? card)
        {
            CardModel newCard = new CardModel();
            if (card != null)
            {
                newCard.IndexId = card.IndexId;
                newCard.CopyFrom(card);
            }
            return newCard;
        }

        /// <summary>
        /// Takes the values an edit can change; the position and the mask stay.
        /// </summary>
        public void CopyFrom(CardModel card)
        {
            Issuer = card.Issuer;
            Account = card.Account;
            Secret = card.Secret;
            Icon = card.Icon;
            Mode = card.Mode;
            Algorithm = card.Algorithm;
            Digits = card.Digits;
            Period = card.Period;
            Counter = card.Counter;
        }

        /// <summary>
        /// TOTP by the time and Period, HOTP by Counter; the algorithm's index is the order of
        /// AddViewModel's AlgorithmIndex.
        /// </summary>
        public void UpdateOtpCode()
        {
            int algorithm = Algorithm == "SHA-256" ? 1 : Algorithm == "SHA-512" ? 2 : 0;
            _code = Mode == "hotp"
                ? DllCommand.HotpCode(Secret, algorithm, Digits, Counter)
                : DllCommand.TotpCode(Secret, algorithm, Digits, Period);
            OnPropertyChanged(nameof(OtpCode));
        }

        /// <summary>
        /// One backup entry.
        /// </summary>
        public string ToJsonString(int id, int indexId)
        {
            return JsonConvert.SerializeObject(new OTPData
            {
                Id = id,
                IndexId = indexId,
                Issuer = Issuer,
                Account = Account,
                Secret = Secret,
                Icon = Icon,
                Mode = Mode,
                Algorithm = Algorithm,
                Digits = Digits,
                Period = Period,
                Counter = Counter,
            });
        }

        public static CardModel MakeFromOTPData(OTPData data)
        {
            return new CardModel
            {
                IndexId = data.IndexId,
                Issuer = data.Issuer,
                Account = data.Account,
                Secret = data.Secret,
                Icon = data.Icon,
                Mode = data.Mode,
                Algorithm = data.Algorithm,
                Digits = data.Digits,
                Period = data.Period,
                Counter = data.Counter,
            };
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            field = value;
            OnPropertyChanged(name);
        }
    }
}
