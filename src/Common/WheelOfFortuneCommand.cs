/*
 * Wheel of fortune commands: entering hands the base Command a fixed name and argument, while
 * spinning hands it its own type name, the wheel type and a numeric payment code.
 */
using System.Runtime.CompilerServices;

namespace TorleLix.Common;

public sealed record WheelOfFortuneEnterCommand() : Command("WheelOfFortuneEnter", "1");

public sealed record WheelOfFortuneSpinCommand : Command
{
    public WheelOfFortuneSpinCommand(int wheelType, FortunePaymentType payment)
        : base(nameof(WheelOfFortuneSpinCommand), wheelType, PaymentCode(payment)) => (WheelType, Payment) = (wheelType, payment);

    public int WheelType { get; init; }

    public FortunePaymentType Payment { get; init; }

    /// <summary>
    /// Maps the payment to the code passed to the base: Mushrooms 1, LuckyCoins 2, FreeTurn 4; any
    /// other value throws SwitchExpressionException, so the spin command cannot be constructed.
    /// </summary>
    private static int PaymentCode(FortunePaymentType payment) => payment switch
    {
        FortunePaymentType.Mushrooms => 1,
        FortunePaymentType.LuckyCoins => 2,
        FortunePaymentType.FreeTurn => 4,
        _ => throw new SwitchExpressionException(payment),
    };

    public void Deconstruct(out int WheelType, out FortunePaymentType Payment)
    {
        WheelType = this.WheelType;
        Payment = this.Payment;
    }
}
