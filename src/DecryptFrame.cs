/*
 * Decrypts the bytes in Program.Flag by XORing each one with a repeating key and decoding the
 * result as ASCII, with each step placed inside the GetResult of a custom awaiter that completes
 * synchronously. Every awaiter shares one DecryptFrame, which carries the key, output buffer,
 * index, range flag and text between steps. The extension methods chain awaiters, so awaiting one
 * awaiter's result yields the next: buffer allocation, then index reset, then the XOR and
 * increment per byte, a range check returning a bool, and finally decoding and reading the text.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using AwaitMe;

internal sealed class DecryptFrame
{
    /// <summary>
    /// Must be set and non-empty before any XOR step, since the index is taken modulo its length:
    /// with a 3-byte key, index 4 uses key[1], and an empty key makes the modulo throw
    /// DivideByZeroException.
    /// </summary>
    public byte[] key;
    public byte[] Decrypted;
    public int Index;
    public bool IndexInRange;
    public string Text;
}

internal struct KeyBufferAwaiter : INotifyCompletion
{
    public DecryptFrame Frame;
    public KeyBufferAwaiter(object frame) => Frame = (DecryptFrame)frame;
    /// <summary>
    /// Returning true makes await call GetResult at once; OnCompleted is empty, so a false value
    /// here would leave the continuation never resumed.
    /// </summary>
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    public KeyBufferAwaiter GetResult()
    {
        // Sizing the output to Program.Flag is what lets the later length check bound the XOR pass
        // to the flag bytes.
        Frame.Decrypted = new byte[Program.Flag.Length];
        return this;
    }
}

internal struct IndexResetAwaiter : INotifyCompletion
{
    public DecryptFrame Frame;
    public IndexResetAwaiter(KeyBufferAwaiter awaiter) => Frame = awaiter.Frame;
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    public IndexResetAwaiter GetResult()
    {
        Frame.Index = 0;
        return this;
    }
}

internal struct XorDecryptAwaiter : INotifyCompletion
{
    public DecryptFrame Frame;
    public XorDecryptAwaiter(object frame) => Frame = (DecryptFrame)frame;
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    public XorDecryptAwaiter GetResult()
    {
        Frame.Decrypted[Frame.Index] = (byte)(Program.Flag[Frame.Index] ^ Frame.key[Frame.Index % Frame.key.Length]);
        return this;
    }
}

internal struct IndexIncrementAwaiter : INotifyCompletion
{
    public DecryptFrame Frame;
    public IndexIncrementAwaiter(XorDecryptAwaiter awaiter) => Frame = awaiter.Frame;
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    public IndexIncrementAwaiter GetResult()
    {
        Frame.Index = Frame.Index + 1;
        return this;
    }
}

internal struct LengthCheckAwaiter : INotifyCompletion
{
    public DecryptFrame Frame;
    public LengthCheckAwaiter(object frame) => Frame = (DecryptFrame)frame;
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    public LengthCheckAwaiter GetResult()
    {
        // With a 5-byte buffer this stays true for indexes 0 to 4 and turns false once the
        // increment reaches 5.
        Frame.IndexInRange = Frame.Index < Frame.Decrypted.Length;
        return this;
    }
}

internal struct LengthCheckResultAwaiter : INotifyCompletion
{
    public DecryptFrame Frame;
    public LengthCheckResultAwaiter(LengthCheckAwaiter awaiter) => Frame = awaiter.Frame;
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    /// <summary>
    /// Returns the flag stored by LengthCheckAwaiter.GetResult, so it is current only if that ran
    /// after the last increment.
    /// </summary>
    public bool GetResult() => Frame.IndexInRange;
}

internal struct AsciiDecodeAwaiter : INotifyCompletion
{
    public DecryptFrame Frame;
    public AsciiDecodeAwaiter(object frame) => Frame = (DecryptFrame)frame;
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    public AsciiDecodeAwaiter GetResult()
    {
        // Encoding.ASCII turns any byte above 0x7F into '?'.
        Frame.Text = Encoding.ASCII.GetString(Frame.Decrypted);
        return this;
    }
}

internal struct DecodedTextAwaiter : INotifyCompletion
{
    public DecryptFrame Frame;
    public DecodedTextAwaiter(object frame) => Frame = (DecryptFrame)frame;
    public bool IsCompleted => true;
    public void OnCompleted(Action continuation)
    {
    }

    public string GetResult() => Frame.Text;
}

static class DecryptAwaiterExtensions
{
    /// <summary>
    /// Extends DecryptFrame, so awaiting the frame starts the decryption chain.
    /// </summary>
    internal static KeyBufferAwaiter GetAwaiter(this DecryptFrame frame) => new KeyBufferAwaiter(frame);
    internal static IndexResetAwaiter GetAwaiter(this KeyBufferAwaiter awaiter) => new IndexResetAwaiter(awaiter);
    /// <summary>
    /// Awaiting the returned awaiter runs only the increment step, so the XOR in its own GetResult
    /// happens only when that is called directly first.
    /// </summary>
    internal static XorDecryptAwaiter ToXorAwaiter(this object frame) => new XorDecryptAwaiter(frame);
    internal static IndexIncrementAwaiter GetAwaiter(this XorDecryptAwaiter awaiter) => new IndexIncrementAwaiter(awaiter);
    internal static LengthCheckAwaiter ToLengthAwaiter(this object frame) => new LengthCheckAwaiter(frame);
    internal static LengthCheckResultAwaiter GetAwaiter(this LengthCheckAwaiter awaiter) => new LengthCheckResultAwaiter(awaiter);
    internal static AsciiDecodeAwaiter ToDecodeAwaiter(this object frame) => new AsciiDecodeAwaiter(frame);
    internal static DecodedTextAwaiter ToTextAwaiter(this object frame) => new DecodedTextAwaiter(frame);
}
