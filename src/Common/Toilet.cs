using System;
using TorleLix.Properties;

namespace TorleLix.Common
{
    /// <summary>
    ///     Respresents the toilet.
    /// </summary>
    public sealed class Toilet : GameElement
    {
        private readonly Account _account;
        private DateTime _lastUpdate;
        private int _availableSacrifices;
        private int _auraLevel;
        private int _manaNow;
        private int _manaMaximum;
        private DateTime _usedDate;

        /// <summary>
        /// Constructor for the toilet.
        /// </summary>
        /// <param name="acc">Parent account</param>
        public Toilet(Account acc)
            : base("Toilet", acc, LogSource.Tavern)
        {
            _account = acc;
        }

        /// <summary>
        /// Amount of items that be thrown into the toilet.
        /// </summary>
        public int AvailableSacrifices
        {
            get { return _availableSacrifices; }
            private set { _account.SetTrackedField(ref _availableSacrifices, value, "Toilet"); }
        }

        /// <summary>
        /// Current aura level.
        /// </summary>
        public int AuraLevel
        {
            get { return _auraLevel; }
            private set { _account.SetTrackedField(ref _auraLevel, value, "Toilet"); }
        }

        /// <summary>
        /// Whether the toilet is unlocked.
        /// </summary>
        public bool IsUnlocked => AuraLevel != 0;

        /// <summary>
        /// Whether there are sacrifices left.
        /// </summary>
        public bool HasSacrificesLeft => AvailableSacrifices != 0;

        /// <summary>
        /// Whether the toilet is full.
        /// </summary>
        public bool IsFull => ManaNow >= ManaMaximum;

        /// <summary>
        /// Progress of filling up the current level.
        /// </summary>
        public int Progress => ManaMaximum == 0 ? 0 : (ManaNow * 100) / ManaMaximum;

        /// <summary>
        /// Current aura amount.
        /// </summary>
        public int ManaNow
        {
            get { return _manaNow; }
            private set { _account.SetTrackedField(ref _manaNow, value, "Toilet"); }
        }

        /// <summary>
        /// Required aura amount for the next level.
        /// </summary>
        public int ManaMaximum
        {
            get { return _manaMaximum; }
            private set { _account.SetTrackedField(ref _manaMaximum, value, "Toilet"); }
        }

        /// <summary>
        /// Last time the toilet was used.
        /// </summary>
        public DateTime UsedDate
        {
            get { return _usedDate; }
            set { _account.SetTrackedField(ref _usedDate, value, "Toilet"); }
        }

        /// <summary>
        /// Textual description of the toilet status.
        /// </summary>
        public override string ToString()
        {
            // The check mark appears only when the toilet is unlocked and no sacrifices are left.
            return $"{Progress}% ({AuraLevel}){(!HasSacrificesLeft && IsUnlocked ? " ✓" : "")}";
        }

        /// <summary>
        /// Requests an update from the server if the local data is outdated by using a poll request.
        /// </summary>
        public void UpdateIfRequired()
        {
            // Only the server date is compared, so at most one poll runs per server day once an
            // update method has stored today's date.
            var currentDate = _account.Server.CurrentTime.Date;
            if (_lastUpdate >= currentDate)
            {
                // Not needed
                return;
            }
            // This method never sets _lastUpdate, so a failed poll is retried on the next call.
            var result = _account.Send(new PollCommand()).Error;
            if (result != null)
            {
                Warn($"Could not update the toilet: {result}");
            }
        }

        /// <summary>
        /// Updates the toilet with data from an Arcane Toilet request.
        /// </summary>
        public void UpdateFromArcaneToilet(System.Collections.Generic.List<int> data)
        {
            // A short list or a level of zero or less changes nothing, including _lastUpdate, so a
            // locked toilet keeps getting polled once per call.
            if (data.Count < 4 || data[0] <= 0)
            {
                return;
            }
            AuraLevel = data[0];
            ManaNow = data[1];
            // data[2] is not read; the maximum comes from index 3.
            ManaMaximum = data[3];
            _lastUpdate = _account.Server.CurrentTime.Date;
        }

        /// <summary>
        /// Updates the toilet with data of the player save.
        /// </summary>
        public void UpdateWithPlayerSave(System.Collections.Generic.List<string> data)
        {
            // Reads indexes 491, 492 and 515 (491 + 24), so at least 516 entries are needed.
            // int.Parse throws on a non-numeric entry.
            const int offset = 491;
            if (data.Count < offset + 25)
            {
                // Toilet not available or entry missing
                return;
            }
            AuraLevel = int.Parse(data[offset]);
            ManaNow = int.Parse(data[offset + 1]);
            ManaMaximum = int.Parse(data[offset + 24]);
            _lastUpdate = _account.Server.CurrentTime.Date;
        }

        /// <summary>
        /// Updates the sacrificies from a getToiletState response.
        /// </summary>
        public void UpdateSacrifices(string toiletstate)
        {
            int[] r = SFTools.MakeIntList(toiletstate);
            // Needs at least three values; a shorter list throws IndexOutOfRangeException.
            AvailableSacrifices = r[2];
        }

        /// <summary>
        /// Puts an item into the toilet.
        /// </summary>
        public void ThrowItemIn(BagPosition item)
        {
            // default(DateTime) means no use date is known, and then nothing is logged. This only
            // logs and does not block the throw.
            if (UsedDate != default(DateTime))
            {
                Debug($"Toilet last time used: {UsedDate.ToShortDateString()}");
            }
            InfoFmt(Resources.wcPut, item);
            // Errors are only logged, so the caller carries on as if the item went in.
            var result = _account.Send(new PutWCCommand(item)).Error;
            if (result != null)
            {
                Warn("Could not throw item into the the toilet: " + result);
            }
        }

        /// <summary>
        /// Flushes the toilet to get the next level.
        /// </summary>
        public void Flush()
        {
            Info(Resources.wcFlush);
            var result = _account.Send(new ToiletFlushCommand()).Error;
            if (result != null)
            {
                Warn("Could not flush the toilet: " + result);
            }
        }
    }
}
