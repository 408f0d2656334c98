using System;
using System.Timers;
using TorleLix.Properties;

namespace TorleLix.Common
{
	/// <summary>
	/// The leasable mounts by their server number, slowest first.
	/// </summary>
	public enum Mount
	{
		Cow = 1,
		Horse = 2,
		Tiger = 3,
		Dragon = 4
	}

	public static class MountTypeExtension
	{
		/// <summary>
		/// Returns the speed the mount runs with
		/// </summary>
		public static int Speed(this Mount type) => type switch
		{
			Mount.Cow => 10,
			Mount.Horse => 20,
			Mount.Tiger => 30,
			Mount.Dragon => 50
		};

		/// <summary>
		/// Returns the mount in the correct translation
		/// </summary>
		public static string LocalizedString(this Mount type) => type switch
		{
			Mount.Cow => Resources.Kuh,
			Mount.Horse => Resources.Pferd,
			Mount.Tiger => Resources.Tiger,
			Mount.Dragon => Resources.Drache
		};

		/// <summary>
		/// Returns price and mushroom value needed to lease a mount
		/// </summary>
		public static (double Price, int Mushrooms) Price(this Mount type) => type switch
		{
			Mount.Cow => (1, 0),
			Mount.Horse => (5, 0),
			Mount.Tiger => (10, 1),
			Mount.Dragon => (0, 25)
		};

		/// <summary>
		/// Dragon costs only mushrooms, so its gold check is skipped. Cow and Horse cost only gold,
		/// so their mushroom check is skipped.
		/// </summary>
		public static BuyMountError Lease(
			this Mount mountType, Account acc, bool ignoreMinGold = false,
			bool ignoreMinMushrooms = false, bool saveWhenShort = true
		)
		{
			var (price, mush) = mountType.Price();

			if (mush > 0)
			{
				// The MinMushrooms reserve is kept unless ignored. With 30 mushrooms and a minimum
				// of 10, 20 are usable, so a Dragon at 25 fails.
				var checkMush = acc.Mushrooms - (ignoreMinMushrooms ? 0 : acc.Settings.MinMushrooms);
				if (mush > checkMush)
				{
					acc.Log.writeLog(string.Format(Resources.MountError, Resources.MountCauseMush), LogWeight.Warn, LogSource.Tavern);
					return BuyMountError.NotEnoughMushrooms;
				}
			}

			if (price > 0)
			{
				var checkGold = ignoreMinGold ? acc.Gold : acc.AvailableGold(MoneyUsage.Mount);
				if (price > checkGold)
				{
					// A saving goal is recorded before returning NotEnoughGold, so later purchases
					// hold that gold back.
					if (saveWhenShort && !acc.Settings.ExcludeMountFromSave)
					{
						acc.Log.writeLog(string.Format(Resources.LogSavingForOtherThings, 
													   acc.SavingsCount),
										 LogWeight.Warn, LogSource.Tavern);
						acc.SaveMoney(MoneyUsage.Mount, price,
						              string.Format(Resources.LogSavingForMount, price));
	                }

					acc.Log.writeLog(string.Format(Resources.MountError, Resources.MountCauseGold), LogWeight.Warn, LogSource.Tavern);
					return BuyMountError.NotEnoughGold;
				}
			}
			


			// A faster current mount is never replaced. In that case nothing is sent and Other is
			// returned.
			if (acc.Mount == null || acc.Mount.Value.Speed() <= mountType.Speed())
			{
				acc.Log.writeLog(Resources.mountVerlaengern, LogWeight.Info, LogSource.Tavern);
				var answer = acc.Send(new LeaseMountCommand(mountType));

				if (!answer.IsError)
				{
					if (mush > 0)
					{
						acc.Log.writeLog(string.Format(Resources.MountBoughtMush, mush), LogWeight.Info, LogSource.Mushrooms);
					}

					return BuyMountError.None;
				}

				acc.Log.writeLog("Error while buying mount: " + answer.ErrorString, LogWeight.Warn, LogSource.Tavern);
			}

			return BuyMountError.Other;
		}

	}

	public class MountTasker : Tasker
	{
		private Account account;

		private DateTime lastMountTry = DateTime.MinValue;

		public MountTasker(Account acc) : base(acc, LogSource.Tavern)
		{
			account = acc;
		}


		/// <summary>
		///     Buys a mount
		/// </summary>
		public void DoMount()
		{
			// Mount savings are cleared on every run, so a goal exists only while the latest lease
			// attempt was short of gold.
			account.ClearSavings(MoneyUsage.Mount);

			if (!MountNeeded()) return;

			var mountToBuy = Settings.Mount;
			if (mountToBuy == null)
			{
				mountToBuy = Mount.Cow;
				Error("You have no mount chosen, but activated buying, going to buy cheapest mount!");
			}

			while (mountToBuy != null)
			{
				var res = mountToBuy.Value.Lease(
						account,
						Settings.ExcludeMountFromSave,
						Settings.ExcludeMountFromSaveMushrooms
					   );
				if (Settings.BuyLowerMountWhenMushroomsTooLow && res == BuyMountError.NotEnoughMushrooms)
				{
					// On a mushroom shortage this steps down one enum value until the value is
					// undefined. For example, Dragon goes to Tiger, which goes to Horse, which
					// needs no mushrooms.
					var tmp = mountToBuy.Value - 1;
                    mountToBuy = Enum.IsDefined(tmp) ? tmp : null;
				}
				else
				{
					break;
				}
			}

			// Success or failure both start the six-hour wait checked in MountNeeded.
			lastMountTry = DateTime.Now;
		}


		/// <summary>
		///     Returns if TorleLix should buy a mount
		/// </summary>
		private bool MountNeeded()
		{
			// not allowed to buy one, or account not ready yet
			if (!Settings.BuyMount || !account.Initialised)
			{
				return false;
			}

			// No lease is attempted while a day or more of the current mount remains.
			if ((account.MountEnd - DateTime.Now).TotalDays >= 1)
			{
				return false;
			}

			if (lastMountTry != DateTime.MinValue)
			{
				// We only try to buy every 6 hours so we don't waste too much mushrooms if the user has to few so we skip the whole thing here
				if ((DateTime.Now - lastMountTry).TotalHours < 6)
				{
					return false;
				}
			}

			// When no mount is chosen, 10 is Cow's speed.
			var wantedMount = Settings.Mount != null ? Settings.Mount.Value.Speed() : 10;

			if (account.Mount != null && account.Mount.Value.Speed() > wantedMount)
			{
				return false;
			}

			return true;
		}
	}
}
