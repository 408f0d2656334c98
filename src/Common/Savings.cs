using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Timers;
using TorleLix.Properties;

namespace TorleLix.Common
{
	/// <summary>
	/// Record equality compares Amount, Description and ForSlot, so a goal with all three equal
	/// counts as already withheld.
	/// </summary>
	public sealed record MoneyGoal(double Amount, string Description, ItemEquipPos? ForSlot = null);

	public class MoneySaverTasker : Tasker
	{
		private Account account;

		public MoneySaverTasker(Account acc) : base(acc, LogSource.Account) => account = acc;
		private readonly EnumMap<MoneyUsage, List<MoneyGoal>> _goals = new();
		/// <summary>
		/// This holds the amount each usage had when it was last cleared. It is used only to avoid
		/// repeating the first-time log line.
		/// </summary>
		private readonly EnumMap<MoneyUsage, double> _withheldBeforeClear = new();

		/// <summary>
		/// Gets the total amount being withheld from purchases
		/// </summary>
		public double SavingsAmount => _goals.Values.Where(goals => goals is not null)
											 .SelectMany(goals => goals)
											 .Sum(g => g.Amount);

		public int SavingsCount => RecordedGoals.Count();

		/// <summary>
		/// Gets the descriptions of everything money is being withheld for
		/// </summary>
		public string Savings => string.Join('\n', RecordedGoals
												   .Where(g => !string.IsNullOrEmpty(g.Description))
												   .Select(g => g.Description));

		private IEnumerable<MoneyGoal> RecordedGoals =>
			_goals.Values.Where(goals => goals is not null)
				  .SelectMany(goals => goals);

		/// <summary>
		/// Returns the amount of gold being withheld for the specified usage amount
		/// </summary>
		public double SavingsFor(MoneyUsage usage)
			=> _goals[usage]?.Sum(g => g.Amount) ?? 0d;

		/// <summary>
		/// A null usage returns the whole total. With Mount 100 and another usage 50,
		/// SavingsExcept(Mount) returns 50.
		/// </summary>
		public double SavingsExcept(MoneyUsage? usage)
			=> SavingsAmount - (usage is {} u ? SavingsFor(u) : 0);

		/// <summary>
		/// Withhold money for the specified amount for the specified usage category
		/// </summary>
		/// <returns>Whether this is a new entry</returns>
		public bool SaveMoney(MoneyUsage usage, double amount, string description, ItemEquipPos? forSlot = null)
		{
			// Nothing is recorded when saving is off or the amount is zero or negative.
			if (!Settings.SaveMoney || amount <= 0) return false;

			var newGoal = new MoneyGoal(amount, description, forSlot);

			var list = GoalsFor(usage);

			if (list.Contains(newGoal))
			{
				// Already withheld for this
				return false;
			}

			// Callers that clear and re-add the same goal every run log this only once, because
			// the amount before the clear is still above zero.
			if (list.IsEmpty() && _withheldBeforeClear[usage] <= 0)
			{
				// Save money called probably for the first time, print reason
				var reason = string.Format(Resources.LogSavingMoney,
										   amount.Pretty(),
										   account.AvailableGold(usage).Pretty());
				Info($"{reason}{Environment.NewLine}{description}", LogSource.Equipment);
			}

			list.Add(newGoal);
			return true;
		}

		public void ClearSavings(MoneyUsage usage)
		{
			_withheldBeforeClear[usage] = SavingsFor(usage);
			GoalsFor(usage).Clear();
		}

		/// <summary>
		/// Reset saved money
		/// </summary>
		public void Reset()
		{
			foreach (var (usage, _) in _goals)
			{
				// Zeroing this lets the next SaveMoney log its reason again.
				_withheldBeforeClear[usage] = 0;
				GoalsFor(usage).Clear();
			}
		}

		public bool IsSavingForItem(ItemEquipPos equipmentSlot)
			=> RecordedGoals.Any(g => g.ForSlot == equipmentSlot);

		private List<MoneyGoal> GoalsFor(MoneyUsage usage)
		{
			var registry = _goals;
			// Lists are created on first use, so map values can be null until then. The readers
			// above filter out nulls.
			return registry[usage] ??= new();
		}
	}
}
