/*
 * Runs a console serial-key challenge as chains of synchronous awaiter steps. Each struct does one
 * action in GetResult, such as printing a banner row, reading the serial or testing one rule, and
 * keeps its results on a shared frame object. Awaiting a step calls a GetAwaiter extension that
 * builds the next step from it and copies its Frame along, so nested awaits run the steps in an
 * order fixed by the types. The Await-named extensions on object start a chain from a bare frame
 * instead. Three frame types are threaded through: ValidationState for prompting, validating and
 * printing the flag, ParseContext for the format checks, and StateMachineFrame for a two-term sum
 * loop.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Entry step reached by awaiting a ValidationState itself, through the GetAwaiter extension on
/// that type. Its constructor takes object and casts it, so passing any other frame type throws
/// InvalidCastException.
/// </summary>
internal struct StartAwaiter : INotifyCompletion
{
	/// <summary>
	/// Shared frame for this chain. Each later step copies it from the step before, so fields
	/// written here are seen further down.
	/// </summary>
	public ValidationState Frame;

	public StartAwaiter(object state) => Frame = (ValidationState)state;

	/// <summary>
	/// Fixed at true, so the await pattern calls GetResult at once and the step runs synchronously
	/// inside the awaiting method, with no suspension.
	/// </summary>
	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Left empty: because IsCompleted is always true, the awaiting code takes the completed path
	/// and never registers a continuation here.
	/// </summary>
	public void OnCompleted(Action continuation)
	{
	}

	/// <summary>
	/// Prints the first of the six top rows of the opening banner. Their art is not in the source, so
	/// this step and the five after it each write an empty line as a placeholder.
	/// </summary>
	public StartAwaiter GetResult()
	{
		Console.WriteLine();
		return this;
	}
}

/// <summary>
/// Second blank banner row. Its constructor takes the StartAwaiter, so the type system fixes its
/// place right after the first step.
/// </summary>
internal struct SecondStepAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	/// <summary>
	/// Copies only the frame from the previous step; the previous step's other state, if any, is
	/// dropped.
	/// </summary>
	public SecondStepAwaiter(StartAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public SecondStepAwaiter GetResult()
	{
		Console.WriteLine();
		return this;
	}
}

/// <summary>
/// Third blank banner row, built from the second step.
/// </summary>
internal struct ThirdStepAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public ThirdStepAwaiter(SecondStepAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ThirdStepAwaiter GetResult()
	{
		Console.WriteLine();
		return this;
	}
}

/// <summary>
/// Fourth blank banner row, built from the third step.
/// </summary>
internal struct FourthStepAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public FourthStepAwaiter(ThirdStepAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public FourthStepAwaiter GetResult()
	{
		Console.WriteLine();
		return this;
	}
}

/// <summary>
/// Fifth blank banner row, built from the fourth step.
/// </summary>
internal struct FifthStepAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public FifthStepAwaiter(FourthStepAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public FifthStepAwaiter GetResult()
	{
		Console.WriteLine();
		return this;
	}
}

/// <summary>
/// Sixth and last blank row. Awaiting its result leads on to ShrugTopAwaiter.
/// </summary>
internal struct SixthStepAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public SixthStepAwaiter(FifthStepAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public SixthStepAwaiter GetResult()
	{
		Console.WriteLine();
		return this;
	}
}

/// <summary>
/// Prints a fixed art row after the six blank rows. Each doubled backslash in the literal prints as
/// a single one.
/// </summary>
internal struct ShrugTopAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public ShrugTopAwaiter(SixthStepAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ShrugTopAwaiter GetResult()
	{
		Console.WriteLine("                                                                             \\_\\/_/|/ ");
		return this;
	}
}

/// <summary>
/// Prints the fixed credit row. It reads nothing from the frame.
/// </summary>
internal struct CreditLineAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public CreditLineAwaiter(ShrugTopAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public CreditLineAwaiter GetResult()
	{
		Console.WriteLine("Made by Robin (https://robin.example/)");
		return this;
	}
}

/// <summary>
/// Last banner step. There is no GetAwaiter extension for this type, so awaiting its result does
/// not compile and the banner chain ends here.
/// </summary>
internal struct CrackChallengeAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public CrackChallengeAwaiter(CreditLineAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public CrackChallengeAwaiter GetResult()
	{
		Console.WriteLine("Let's see if you can crack this one!");
		return this;
	}
}

/// <summary>
/// Starts the input chain from an object frame through AwaitSerialPrompt. It uses Console.Write
/// rather than WriteLine so the typed serial appears on the prompt's line.
/// </summary>
internal struct SerialPromptAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public SerialPromptAwaiter(object state) => Frame = (ValidationState)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public SerialPromptAwaiter GetResult()
	{
		Console.Write("Enter serial [Leave empty for exit]: ");
		return this;
	}
}

/// <summary>
/// Reads one line of input into the frame's Value. It is built from the prompt step, so it follows
/// the prompt.
/// </summary>
internal struct ReadSerialAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public ReadSerialAwaiter(SerialPromptAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ReadSerialAwaiter GetResult()
	{
		// ReadLine returns null once standard input reaches end of stream. That null is stored as
		// is and handled by the next step.
		Frame.Value = Console.ReadLine();
		return this;
	}
}

/// <summary>
/// Turns the raw input into the SerialEmpty flag used to stop the program's loop.
/// </summary>
internal struct EmptySerialCheckAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public EmptySerialCheckAwaiter(ReadSerialAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public EmptySerialCheckAwaiter GetResult()
	{
		// Null and "" both count as empty, so closed input behaves like pressing Enter on a blank
		// line. A line of spaces is not empty here.
		Frame.SerialEmpty = string.IsNullOrEmpty(Frame.Value);
		return this;
	}
}

/// <summary>
/// Chain-ending step that returns bool, so an awaiting if or loop sees true while the user typed
/// something.
/// </summary>
internal struct NotEmptyResultAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public NotEmptyResultAwaiter(EmptySerialCheckAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		// Inverts the stored flag: an empty or null serial gives false.
		return !Frame.SerialEmpty;
	}
}

/// <summary>
/// Started from an object frame through AwaitValidation. It stores the verdict of
/// AwaitMe.Program.IsValid, so Value must already be filled by the read step on the same frame.
/// </summary>
internal struct ValidateSerialAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public ValidateSerialAwaiter(object state) => Frame = (ValidationState)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ValidateSerialAwaiter GetResult()
	{
		Frame.SerialValid = AwaitMe.Program.IsValid(Frame.Value);
		return this;
	}
}

/// <summary>
/// Returns true when the serial failed, so the failure branch is taken when the awaited value is
/// true.
/// </summary>
internal struct NotValidResultAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public NotValidResultAwaiter(ValidateSerialAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return !Frame.SerialValid;
	}
}

/// <summary>
/// Starts the success banner from an object frame through AwaitAsciiLogo. Each logo row is its own
/// step, built from the one before, so the rows print in a fixed order.
/// </summary>
internal struct AsciiLogoLine1Awaiter : INotifyCompletion
{
	public ValidationState Frame;

	public AsciiLogoLine1Awaiter(object state) => Frame = (ValidationState)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public AsciiLogoLine1Awaiter GetResult()
	{
		Console.WriteLine("                      _ _      _____                           _____ _           _    ____    ");
		return this;
	}
}

internal struct AsciiLogoLine2Awaiter : INotifyCompletion
{
	public ValidationState Frame;

	public AsciiLogoLine2Awaiter(AsciiLogoLine1Awaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public AsciiLogoLine2Awaiter GetResult()
	{
		// Each \\ in these literals prints as one backslash, so the rows look uneven in source but
		// line up on screen.
		Console.WriteLine("                     (_) |    / ____|                         / ____| |         | |  / /\\ \\ _ ");
		return this;
	}
}

internal struct AsciiLogoLine3Awaiter : INotifyCompletion
{
	public ValidationState Frame;

	public AsciiLogoLine3Awaiter(AsciiLogoLine2Awaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public AsciiLogoLine3Awaiter GetResult()
	{
		Console.WriteLine("   __ ___      ____ _ _| |_  | (___   ___ _ __ ___  ___ _ __ | (___ | |__   ___ | |_| |  | (_)");
		return this;
	}
}

internal struct AsciiLogoLine4Awaiter : INotifyCompletion
{
	public ValidationState Frame;

	public AsciiLogoLine4Awaiter(AsciiLogoLine3Awaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public AsciiLogoLine4Awaiter GetResult()
	{
		Console.WriteLine("  / _` \\ \\ /\\ / / _` | | __|  \\___ \\ / __| '__/ _ \\/ _ \\ '_ \\ \\___ \\| '_ \\ / _ \\| __| |  | |  ");
		return this;
	}
}

internal struct AsciiLogoLine5Awaiter : INotifyCompletion
{
	public ValidationState Frame;

	public AsciiLogoLine5Awaiter(AsciiLogoLine4Awaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public AsciiLogoLine5Awaiter GetResult()
	{
		Console.WriteLine(" | (_| |\\ V  V / (_| | | |_   ____) | (__| | |  __/  __/ | | |____) | | | | (_) | |_| |  | |_ ");
		return this;
	}
}

internal struct AsciiLogoLine6Awaiter : INotifyCompletion
{
	public ValidationState Frame;

	public AsciiLogoLine6Awaiter(AsciiLogoLine5Awaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public AsciiLogoLine6Awaiter GetResult()
	{
		Console.WriteLine("  \\__,_| \\_/\\_/ \\__,_|_|\\__| |_____/ \\___|_|  \\___|\\___|_| |_|_____/|_| |_|\\___/ \\__| |  | ( )");
		return this;
	}
}

/// <summary>
/// Closing art row printed after the six logo rows.
/// </summary>
internal struct ShrugBottomAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public ShrugBottomAwaiter(AsciiLogoLine6Awaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ShrugBottomAwaiter GetResult()
	{
		Console.WriteLine("                                                                                     \\_\\/_/|/ ");
		return this;
	}
}

/// <summary>
/// Blank line separating the art from the flag message.
/// </summary>
internal struct BlankLineAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public BlankLineAwaiter(ShrugBottomAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public BlankLineAwaiter GetResult()
	{
		Console.WriteLine();
		return this;
	}
}

/// <summary>
/// Uses Console.Write so the flag printed by the next step lands on the same line.
/// </summary>
internal struct ValidFlagPromptAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public ValidFlagPromptAwaiter(BlankLineAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ValidFlagPromptAwaiter GetResult()
	{
		Console.Write("Valid! Here is your flag: ");
		return this;
	}
}

/// <summary>
/// Final success step. It turns the entered serial into the flag text.
/// </summary>
internal struct PrintFlagAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public PrintFlagAwaiter(ValidFlagPromptAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public PrintFlagAwaiter GetResult()
	{
		// Encodes Value as ASCII bytes and prints whatever GetFlag returns. Encoding.ASCII turns
		// each non-ASCII character into '?', so different inputs can yield the same bytes. A null
		// Value makes GetBytes throw ArgumentNullException, so this step belongs after the
		// non-empty check.
		Console.WriteLine(AwaitMe.Program.GetFlag(Encoding.ASCII.GetBytes(Frame.Value)));
		return this;
	}
}

/// <summary>
/// One-step chain from AwaitNotValid that prints the rejection message. It reads nothing from the
/// frame.
/// </summary>
internal struct NotValidMessageAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public NotValidMessageAwaiter(object state) => Frame = (ValidationState)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public NotValidMessageAwaiter GetResult()
	{
		Console.WriteLine("Not valid!");
		return this;
	}
}

/// <summary>
/// One-step chain from AwaitMarkValid. It sets Accepted on the frame and prints nothing.
/// </summary>
internal struct MarkValidAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public MarkValidAwaiter(object state) => Frame = (ValidationState)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public MarkValidAwaiter GetResult()
	{
		Frame.Accepted = true;
		return this;
	}
}

/// <summary>
/// One-step chain from AwaitReturnMessage that prints a fixed farewell line.
/// </summary>
internal struct ReturnMessageAwaiter : INotifyCompletion
{
	public ValidationState Frame;

	public ReturnMessageAwaiter(object state) => Frame = (ValidationState)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ReturnMessageAwaiter GetResult()
	{
		Console.WriteLine("I will ~~await~~ your return!");
		return this;
	}
}

/// <summary>
/// Wires the chains. Each GetAwaiter extension maps one step type to the next, and C# finds these
/// extensions when it resolves await on a step value. The Await-named methods extend object, so
/// they appear on every value and rely on the constructor cast to reject the wrong frame.
/// </summary>
internal static class SerialAwaitExtensions
{
	/// <summary>
	/// Extends ValidationState, so awaiting the frame starts the StartAwaiter chain.
	/// </summary>
	internal static StartAwaiter GetAwaiter(this ValidationState state) => new StartAwaiter(state);

	internal static SecondStepAwaiter GetAwaiter(this StartAwaiter previous) => new SecondStepAwaiter(previous);

	internal static ThirdStepAwaiter GetAwaiter(this SecondStepAwaiter previous) => new ThirdStepAwaiter(previous);

	internal static FourthStepAwaiter GetAwaiter(this ThirdStepAwaiter previous) => new FourthStepAwaiter(previous);

	internal static FifthStepAwaiter GetAwaiter(this FourthStepAwaiter previous) => new FifthStepAwaiter(previous);

	internal static SixthStepAwaiter GetAwaiter(this FifthStepAwaiter previous) => new SixthStepAwaiter(previous);

	internal static ShrugTopAwaiter GetAwaiter(this SixthStepAwaiter previous) => new ShrugTopAwaiter(previous);

	internal static CreditLineAwaiter GetAwaiter(this ShrugTopAwaiter previous) => new CreditLineAwaiter(previous);

	internal static CrackChallengeAwaiter GetAwaiter(this CreditLineAwaiter previous) => new CrackChallengeAwaiter(previous);

	/// <summary>
	/// Begins the prompt-and-read chain. The argument must be a ValidationState or the constructor
	/// cast throws.
	/// </summary>
	internal static SerialPromptAwaiter AwaitSerialPrompt(this object state) => new SerialPromptAwaiter(state);

	internal static ReadSerialAwaiter GetAwaiter(this SerialPromptAwaiter previous) => new ReadSerialAwaiter(previous);

	internal static EmptySerialCheckAwaiter GetAwaiter(this ReadSerialAwaiter previous) => new EmptySerialCheckAwaiter(previous);

	internal static NotEmptyResultAwaiter GetAwaiter(this EmptySerialCheckAwaiter previous) => new NotEmptyResultAwaiter(previous);

	/// <summary>
	/// Begins the two-step validation chain on a ValidationState frame.
	/// </summary>
	internal static ValidateSerialAwaiter AwaitValidation(this object state) => new ValidateSerialAwaiter(state);

	internal static NotValidResultAwaiter GetAwaiter(this ValidateSerialAwaiter previous) => new NotValidResultAwaiter(previous);

	/// <summary>
	/// Begins the logo-and-flag chain, which ends with PrintFlagAwaiter.
	/// </summary>
	internal static AsciiLogoLine1Awaiter AwaitAsciiLogo(this object state) => new AsciiLogoLine1Awaiter(state);

	internal static AsciiLogoLine2Awaiter GetAwaiter(this AsciiLogoLine1Awaiter previous) => new AsciiLogoLine2Awaiter(previous);

	internal static AsciiLogoLine3Awaiter GetAwaiter(this AsciiLogoLine2Awaiter previous) => new AsciiLogoLine3Awaiter(previous);

	internal static AsciiLogoLine4Awaiter GetAwaiter(this AsciiLogoLine3Awaiter previous) => new AsciiLogoLine4Awaiter(previous);

	internal static AsciiLogoLine5Awaiter GetAwaiter(this AsciiLogoLine4Awaiter previous) => new AsciiLogoLine5Awaiter(previous);

	internal static AsciiLogoLine6Awaiter GetAwaiter(this AsciiLogoLine5Awaiter previous) => new AsciiLogoLine6Awaiter(previous);

	internal static ShrugBottomAwaiter GetAwaiter(this AsciiLogoLine6Awaiter previous) => new ShrugBottomAwaiter(previous);

	internal static BlankLineAwaiter GetAwaiter(this ShrugBottomAwaiter previous) => new BlankLineAwaiter(previous);

	internal static ValidFlagPromptAwaiter GetAwaiter(this BlankLineAwaiter previous) => new ValidFlagPromptAwaiter(previous);

	internal static PrintFlagAwaiter GetAwaiter(this ValidFlagPromptAwaiter previous) => new PrintFlagAwaiter(previous);

	internal static NotValidMessageAwaiter AwaitNotValid(this object state) => new NotValidMessageAwaiter(state);

	internal static MarkValidAwaiter AwaitMarkValid(this object state) => new MarkValidAwaiter(state);

	internal static ReturnMessageAwaiter AwaitReturnMessage(this object state) => new ReturnMessageAwaiter(state);
}

/// <summary>
/// Steps of the serial check. They share one ParseContext whose Valid field holds the final
/// validity.
/// </summary>
internal struct InputLengthAwaiter : INotifyCompletion
{
	/// <summary>
	/// Parse state shared by one check. Input, parts, parsed numbers, the loop position and all
	/// pass or fail flags live here.
	/// </summary>
	public ParseContext Frame;

	/// <summary>
	/// Built by awaiting a ParseContext directly. The cast rejects any other frame type.
	/// </summary>
	public InputLengthAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public InputLengthAwaiter GetResult()
	{
		// A valid serial is four 5-character groups joined by three dashes, 4 * 5 + 3 = 23
		// characters. Any other length sets WrongLength. A null input would throw
		// NullReferenceException here.
		Frame.WrongLength = !(Frame.input.Length == 23);
		return this;
	}
}

/// <summary>
/// Chain-ending step: true when the length is exactly 23.
/// </summary>
internal struct InputLengthOkAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public InputLengthOkAwaiter(InputLengthAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return !Frame.WrongLength;
	}
}

/// <summary>
/// Sets Valid to false on the length-failure path, so ValidResultAwaiter later reads false. The
/// other ClearValidFlag steps do the same after each later check.
/// </summary>
internal struct ResetValidFlagAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ResetValidFlagAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ResetValidFlagAwaiter GetResult()
	{
		Frame.Valid = false;
		return this;
	}
}

/// <summary>
/// Started by AwaitSplitInput. It breaks the input into dash-separated groups for the count and
/// length checks.
/// </summary>
internal struct SplitDashAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public SplitDashAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public SplitDashAwaiter GetResult()
	{
		// Splits on every '-' and keeps empty entries. For example "AB--C" gives three parts, one
		// of them empty, so doubled dashes fail the count or length checks rather than being
		// skipped.
		Frame.Parts = Frame.input.Split("-".ToCharArray());
		return this;
	}
}

internal struct GroupCountAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public GroupCountAwaiter(SplitDashAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public GroupCountAwaiter GetResult()
	{
		// Needs exactly four parts, that is, exactly three dashes in the 23-character input.
		Frame.WrongGroupCount = !(Frame.Parts.Length == 4);
		return this;
	}
}

/// <summary>
/// Chain-ending step: true when there are four parts.
/// </summary>
internal struct GroupCountOkAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public GroupCountOkAwaiter(GroupCountAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return !Frame.WrongGroupCount;
	}
}

/// <summary>
/// Sets Valid to false when the group count is wrong.
/// </summary>
internal struct ClearValidFlagAfterCountAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ClearValidFlagAfterCountAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ClearValidFlagAfterCountAwaiter GetResult()
	{
		Frame.Valid = false;
		return this;
	}
}

/// <summary>
/// Started by AwaitAllocateNumbers. It prepares storage for the parsed groups before the loop.
/// </summary>
internal struct AllocateNumbersAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public AllocateNumbersAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public AllocateNumbersAwaiter GetResult()
	{
		// Four slots, one per group, matching the four parts the count check requires, so
		// Numbers[Position] stays in bounds while Position indexes Parts.
		Frame.Numbers = new int[4];
		return this;
	}
}

/// <summary>
/// Built from AllocateNumbersAwaiter, so awaiting the allocation's result runs this reset right
/// after it and the loop starts at group 0.
/// </summary>
internal struct ResetIndexAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ResetIndexAwaiter(AllocateNumbersAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ResetIndexAwaiter GetResult()
	{
		Frame.Position = 0;
		return this;
	}
}

internal struct GroupLengthAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public GroupLengthAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public GroupLengthAwaiter GetResult()
	{
		// Requires five characters in the current group. Position must be below Parts.Length, or
		// the index throws IndexOutOfRangeException.
		Frame.WrongGroupLength = !(Frame.Parts[Frame.Position].Length == 5);
		return this;
	}
}

/// <summary>
/// Chain-ending step: true when the current group has five characters.
/// </summary>
internal struct GroupLengthOkAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public GroupLengthOkAwaiter(GroupLengthAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return !Frame.WrongGroupLength;
	}
}

/// <summary>
/// Sets Valid to false when a group has the wrong length.
/// </summary>
internal struct ClearValidFlagBeforeParseAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ClearValidFlagBeforeParseAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ClearValidFlagBeforeParseAwaiter GetResult()
	{
		Frame.Valid = false;
		return this;
	}
}

internal struct ParseHexGroupAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ParseHexGroupAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ParseHexGroupAwaiter GetResult()
	{
		// Parses the current group as hexadecimal with the invariant culture into
		// Numbers[Position]. Five hex digits reach at most FFFFF = 1048575, so the int cannot
		// overflow. For example "1A2B3" gives 65536 + 40960 + 512 + 176 + 3 = 107187. HexNumber
		// also allows leading and trailing white space and rejects a "0x" prefix. On failure
		// TryParse writes 0 to the slot.
		Frame.ParseFailed = !int.TryParse(Frame.Parts[Frame.Position], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out Frame.Numbers[Frame.Position]);
		return this;
	}
}

/// <summary>
/// Chain-ending step: true when the group parsed.
/// </summary>
internal struct ParseHexOkAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ParseHexOkAwaiter(ParseHexGroupAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return !Frame.ParseFailed;
	}
}

/// <summary>
/// Sets Valid to false when a group is not hexadecimal.
/// </summary>
internal struct ClearValidFlagAfterParseAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ClearValidFlagAfterParseAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ClearValidFlagAfterParseAwaiter GetResult()
	{
		Frame.Valid = false;
		return this;
	}
}

/// <summary>
/// Advances the loop to the next group. The range check that follows decides whether another pass
/// runs.
/// </summary>
internal struct IncrementIndexAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public IncrementIndexAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public IncrementIndexAwaiter GetResult()
	{
		Frame.Position = Frame.Position + 1;
		return this;
	}
}

internal struct IndexInRangeAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public IndexInRangeAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public IndexInRangeAwaiter GetResult()
	{
		// Loop test for the group pass. With four parts, Position values 0 to 3 are in range and 4
		// is not, so each group can be checked once.
		Frame.PositionInRange = Frame.Position < Frame.Parts.Length;
		return this;
	}
}

/// <summary>
/// Chain-ending step that exposes the range test as bool.
/// </summary>
internal struct IndexInRangeResultAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public IndexInRangeResultAwaiter(IndexInRangeAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return Frame.PositionInRange;
	}
}

internal struct FirstGroupMatchAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public FirstGroupMatchAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public FirstGroupMatchAwaiter GetResult()
	{
		// Compares the first parsed group with the low 20 bits of Compute(32). The mask 1048575
		// equals FFFFF, the largest five-digit hex value, so the masked target always fits one
		// group.
		Frame.FirstGroupMismatch = !(Frame.Numbers[0] == (AwaitMe.Program.Compute(32) & 1048575));
		return this;
	}
}

/// <summary>
/// Chain-ending step: true when group one matched.
/// </summary>
internal struct FirstGroupOkAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public FirstGroupOkAwaiter(FirstGroupMatchAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return !Frame.FirstGroupMismatch;
	}
}

/// <summary>
/// Sets Valid to false on a first-group mismatch.
/// </summary>
internal struct ClearValidFlagAfterFirstAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ClearValidFlagAfterFirstAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ClearValidFlagAfterFirstAwaiter GetResult()
	{
		Frame.Valid = false;
		return this;
	}
}

internal struct SecondGroupMatchAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public SecondGroupMatchAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public SecondGroupMatchAwaiter GetResult()
	{
		// Same rule for the second group, with argument 36.
		Frame.SecondGroupMismatch = !(Frame.Numbers[1] == (AwaitMe.Program.Compute(36) & 1048575));
		return this;
	}
}

internal struct SecondGroupOkAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public SecondGroupOkAwaiter(SecondGroupMatchAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return !Frame.SecondGroupMismatch;
	}
}

/// <summary>
/// Sets Valid to false on a second-group mismatch.
/// </summary>
internal struct ClearValidFlagAfterSecondAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ClearValidFlagAfterSecondAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ClearValidFlagAfterSecondAwaiter GetResult()
	{
		Frame.Valid = false;
		return this;
	}
}

internal struct ThirdGroupMatchAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ThirdGroupMatchAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ThirdGroupMatchAwaiter GetResult()
	{
		// Same rule for the third group, with argument 43.
		Frame.ThirdGroupMismatch = !(Frame.Numbers[2] == (AwaitMe.Program.Compute(43) & 1048575));
		return this;
	}
}

internal struct ThirdGroupOkAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ThirdGroupOkAwaiter(ThirdGroupMatchAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return !Frame.ThirdGroupMismatch;
	}
}

/// <summary>
/// Sets Valid to false on a third-group mismatch.
/// </summary>
internal struct ClearValidFlagAfterThirdAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ClearValidFlagAfterThirdAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ClearValidFlagAfterThirdAwaiter GetResult()
	{
		Frame.Valid = false;
		return this;
	}
}

internal struct FourthGroupMatchAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public FourthGroupMatchAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public FourthGroupMatchAwaiter GetResult()
	{
		// Sets Valid directly instead of a mismatch flag, so the last group decides the outcome.
		// Valid is true only if Numbers[3] equals the masked Compute(54).
		Frame.Valid = Frame.Numbers[3] == (AwaitMe.Program.Compute(54) & 1048575);
		return this;
	}
}

internal struct ValidResultAwaiter : INotifyCompletion
{
	public ParseContext Frame;

	public ValidResultAwaiter(object state) => Frame = (ParseContext)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		// Returns the verdict left on the frame, either by the fourth-group step or false from a
		// ClearValidFlag step.
		return Frame.Valid;
	}
}

/// <summary>
/// Extension wiring for the check steps. GetAwaiter on ParseContext makes awaiting the context
/// start with the length test.
/// </summary>
internal static class SerialCheckAwaitExtensions
{
	internal static InputLengthAwaiter GetAwaiter(this ParseContext state) => new InputLengthAwaiter(state);

	internal static InputLengthOkAwaiter GetAwaiter(this InputLengthAwaiter previous) => new InputLengthOkAwaiter(previous);

	internal static ResetValidFlagAwaiter AwaitResetValidFlag(this object state) => new ResetValidFlagAwaiter(state);

	internal static SplitDashAwaiter AwaitSplitInput(this object state) => new SplitDashAwaiter(state);

	internal static GroupCountAwaiter GetAwaiter(this SplitDashAwaiter previous) => new GroupCountAwaiter(previous);

	internal static GroupCountOkAwaiter GetAwaiter(this GroupCountAwaiter previous) => new GroupCountOkAwaiter(previous);

	internal static ClearValidFlagAfterCountAwaiter AwaitClearValidFlagAfterCount(this object state) => new ClearValidFlagAfterCountAwaiter(state);

	internal static AllocateNumbersAwaiter AwaitAllocateNumbers(this object state) => new AllocateNumbersAwaiter(state);

	internal static ResetIndexAwaiter GetAwaiter(this AllocateNumbersAwaiter previous) => new ResetIndexAwaiter(previous);

	internal static GroupLengthAwaiter AwaitGroupLength(this object state) => new GroupLengthAwaiter(state);

	internal static GroupLengthOkAwaiter GetAwaiter(this GroupLengthAwaiter previous) => new GroupLengthOkAwaiter(previous);

	internal static ClearValidFlagBeforeParseAwaiter AwaitClearValidFlagBeforeParse(this object state) => new ClearValidFlagBeforeParseAwaiter(state);

	internal static ParseHexGroupAwaiter AwaitParseHexGroup(this object state) => new ParseHexGroupAwaiter(state);

	internal static ParseHexOkAwaiter GetAwaiter(this ParseHexGroupAwaiter previous) => new ParseHexOkAwaiter(previous);

	internal static ClearValidFlagAfterParseAwaiter AwaitClearValidFlagAfterParse(this object state) => new ClearValidFlagAfterParseAwaiter(state);

	internal static IncrementIndexAwaiter AwaitIncrementIndex(this object state) => new IncrementIndexAwaiter(state);

	internal static IndexInRangeAwaiter AwaitIndexInRange(this object state) => new IndexInRangeAwaiter(state);

	internal static IndexInRangeResultAwaiter GetAwaiter(this IndexInRangeAwaiter previous) => new IndexInRangeResultAwaiter(previous);

	internal static FirstGroupMatchAwaiter AwaitFirstGroupMatch(this object state) => new FirstGroupMatchAwaiter(state);

	internal static FirstGroupOkAwaiter GetAwaiter(this FirstGroupMatchAwaiter previous) => new FirstGroupOkAwaiter(previous);

	internal static ClearValidFlagAfterFirstAwaiter AwaitClearValidFlagAfterFirst(this object state) => new ClearValidFlagAfterFirstAwaiter(state);

	internal static SecondGroupMatchAwaiter AwaitSecondGroupMatch(this object state) => new SecondGroupMatchAwaiter(state);

	internal static SecondGroupOkAwaiter GetAwaiter(this SecondGroupMatchAwaiter previous) => new SecondGroupOkAwaiter(previous);

	internal static ClearValidFlagAfterSecondAwaiter AwaitClearValidFlagAfterSecond(this object state) => new ClearValidFlagAfterSecondAwaiter(state);

	internal static ThirdGroupMatchAwaiter AwaitThirdGroupMatch(this object state) => new ThirdGroupMatchAwaiter(state);

	internal static ThirdGroupOkAwaiter GetAwaiter(this ThirdGroupMatchAwaiter previous) => new ThirdGroupOkAwaiter(previous);

	internal static ClearValidFlagAfterThirdAwaiter AwaitClearValidFlagAfterThird(this object state) => new ClearValidFlagAfterThirdAwaiter(state);

	internal static FourthGroupMatchAwaiter AwaitFourthGroupMatch(this object state) => new FourthGroupMatchAwaiter(state);

	internal static ValidResultAwaiter AwaitValidResult(this object state) => new ValidResultAwaiter(state);
}

/// <summary>
/// Starts the sum loop from a StateMachineFrame. The terms start at 0 and 1 and the counter at 0,
/// and the next two steps are built from this one, so all three are set together.
/// </summary>
internal struct InitFirstTermAwaiter : INotifyCompletion
{
	public StateMachineFrame Frame;

	public InitFirstTermAwaiter(object state) => Frame = (StateMachineFrame)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public InitFirstTermAwaiter GetResult()
	{
		Frame.FirstTerm = 0;
		return this;
	}
}

internal struct InitSecondTermAwaiter : INotifyCompletion
{
	public StateMachineFrame Frame;

	public InitSecondTermAwaiter(InitFirstTermAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public InitSecondTermAwaiter GetResult()
	{
		Frame.SecondTerm = 1;
		return this;
	}
}

internal struct InitCounterAwaiter : INotifyCompletion
{
	public StateMachineFrame Frame;

	public InitCounterAwaiter(InitSecondTermAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public InitCounterAwaiter GetResult()
	{
		Frame.Counter = 0;
		return this;
	}
}

/// <summary>
/// Adds the two current terms; the shift steps after it move the pair one place. Traced from (0,1):
/// (1,1), (1,2), (2,3), (3,5). After k passes FirstTerm holds the kth Fibonacci number and
/// SecondTerm the (k+1)th.
/// </summary>
internal struct SumTermsAwaiter : INotifyCompletion
{
	public StateMachineFrame Frame;

	public SumTermsAwaiter(object state) => Frame = (StateMachineFrame)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public SumTermsAwaiter GetResult()
	{
		Frame.Sum = Frame.FirstTerm + Frame.SecondTerm;
		return this;
	}
}

internal struct ShiftFirstTermAwaiter : INotifyCompletion
{
	public StateMachineFrame Frame;

	public ShiftFirstTermAwaiter(SumTermsAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ShiftFirstTermAwaiter GetResult()
	{
		// Must run before ShiftSecondTerm, since it reads SecondTerm before that step overwrites
		// it with Sum.
		Frame.FirstTerm = Frame.SecondTerm;
		return this;
	}
}

internal struct ShiftSecondTermAwaiter : INotifyCompletion
{
	public StateMachineFrame Frame;

	public ShiftSecondTermAwaiter(ShiftFirstTermAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public ShiftSecondTermAwaiter GetResult()
	{
		// Stores the new sum as the second term, completing one advance of the pair.
		Frame.SecondTerm = Frame.Sum;
		return this;
	}
}

internal struct IncrementCounterAwaiter : INotifyCompletion
{
	public StateMachineFrame Frame;

	public IncrementCounterAwaiter(ShiftSecondTermAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public IncrementCounterAwaiter GetResult()
	{
		// Counts finished passes. It is built from the shift step, so it follows each addition.
		Frame.Counter = Frame.Counter + 1;
		return this;
	}
}

internal struct CounterBelowLimitAwaiter : INotifyCompletion
{
	public StateMachineFrame Frame;

	public CounterBelowLimitAwaiter(object state) => Frame = (StateMachineFrame)state;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public CounterBelowLimitAwaiter GetResult()
	{
		// Compares the pass count with index. With index 3, counts of 1 and 2 give true and 3
		// gives false, so three passes run if the test follows each pass.
		Frame.CounterBelowLimit = Frame.Counter < Frame.index;
		return this;
	}
}

/// <summary>
/// Chain-ending step that returns the loop test as bool.
/// </summary>
internal struct LoopContinueAwaiter : INotifyCompletion
{
	public StateMachineFrame Frame;

	public LoopContinueAwaiter(CounterBelowLimitAwaiter previous) => Frame = previous.Frame;

	public bool IsCompleted
	{
		get
		{
			return true;
		}
	}

	public void OnCompleted(Action continuation)
	{
	}

	public bool GetResult()
	{
		return Frame.CounterBelowLimit;
	}
}
