/*
 * Holds the state of a computation run through a chain of synchronously completing awaiters that
 * all share one StateMachineFrame. The extension methods map each awaiter type to the next one, so
 * nested awaits on the frame step through the chain in a fixed order. The two awaiters defined
 * here finish it: one copies SecondTerm into Result and the other reads Result back, so the
 * returned value is whatever SecondTerm held at the time of the copy.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed class StateMachineFrame
{
    public int index;
    public int FirstTerm;
    public int SecondTerm;
    public int Counter;
    public int Sum;
    public bool CounterBelowLimit;
    /// <summary>
    /// Written only from SecondTerm by FrameCopyAwaiter; FrameValueAwaiter returns it unchanged.
    /// </summary>
    public int Result;
}

internal struct FrameCopyAwaiter : INotifyCompletion
{
    public StateMachineFrame Frame;
    /// <summary>
    /// The cast throws InvalidCastException if anything other than a StateMachineFrame is passed.
    /// </summary>
    public FrameCopyAwaiter(object frame) => Frame = (StateMachineFrame)frame;
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    public FrameCopyAwaiter GetResult()
    {
        Frame.Result = Frame.SecondTerm;
        return this;
    }
}

internal struct FrameValueAwaiter : INotifyCompletion
{
    public StateMachineFrame Frame;
    public FrameValueAwaiter(object frame) => Frame = (StateMachineFrame)frame;
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    public int GetResult() => Frame.Result;
}

static class AwaiterExtensions
{
    internal static InitFirstTermAwaiter GetAwaiter(this StateMachineFrame frame) => new InitFirstTermAwaiter(frame);
    internal static InitSecondTermAwaiter GetAwaiter(this InitFirstTermAwaiter awaiter) => new InitSecondTermAwaiter(awaiter);
    internal static InitCounterAwaiter GetAwaiter(this InitSecondTermAwaiter awaiter) => new InitCounterAwaiter(awaiter);
    internal static SumTermsAwaiter ToSumAwaiter(this object frame) => new SumTermsAwaiter(frame);
    internal static ShiftFirstTermAwaiter GetAwaiter(this SumTermsAwaiter awaiter) => new ShiftFirstTermAwaiter(awaiter);
    internal static ShiftSecondTermAwaiter GetAwaiter(this ShiftFirstTermAwaiter awaiter) => new ShiftSecondTermAwaiter(awaiter);
    internal static IncrementCounterAwaiter GetAwaiter(this ShiftSecondTermAwaiter awaiter) => new IncrementCounterAwaiter(awaiter);
    internal static CounterBelowLimitAwaiter ToLimitAwaiter(this object frame) => new CounterBelowLimitAwaiter(frame);
    internal static LoopContinueAwaiter GetAwaiter(this CounterBelowLimitAwaiter awaiter) => new LoopContinueAwaiter(awaiter);
    /// <summary>
    /// Taking object lets any value reach the constructor, so a wrong type fails only at its cast.
    /// </summary>
    internal static FrameCopyAwaiter ToCopyAwaiter(this object frame) => new FrameCopyAwaiter(frame);
    internal static FrameValueAwaiter ToValueAwaiter(this object frame) => new FrameValueAwaiter(frame);
}
