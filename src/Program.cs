/*
 * Checks serials, runs a counted loop and decrypts a string by stepping frame objects through
 * chains of awaits. Main prompts over one ValidationState. IsValid, Compute and GetFlag each seed
 * a frame from their argument, run a local async function on it and block on that task with
 * GetAwaiter().GetResult().
 */
using System.Threading.Tasks;

namespace AwaitMe
{
	/// <summary>
	/// Joins the awaiter chains: each chain begun by an Await…/To… extension runs its first step with
	/// GetResult, and every `await` after it runs the next step.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// The encrypted flag bytes are not in the source, so this stays empty unless a caller sets it.
		/// </summary>
		internal static byte[] Flag = new byte[0];

		internal static async Task Main()
		{
			var frame = new ValidationState();
			await await await await await await await await await frame;
			// The loop repeats only while the prompt chain yields true. A false result leaves the
			// loop without reaching the mark step.
			while (await await await frame.AwaitSerialPrompt().GetResult())
			{
				// True here means the serial is rejected: the not-valid step runs and the prompt
				// comes round again.
				if (await frame.AwaitValidation().GetResult())
				{
					frame.AwaitNotValid().GetResult();
					continue;
				}
				// Only a serial that passes the check reaches the logo chain, then the mark step
				// and break.
				await await await await await await await await await frame.AwaitAsciiLogo().GetResult();
				frame.AwaitMarkValid().GetResult();
				break;
			}
			// The return message prints only when the loop ended without accepting a serial.
			if (!frame.Accepted)
			{
				frame.AwaitReturnMessage().GetResult();
			}
		}

		internal static bool IsValid(string input)
		{
			return Check(new ParseContext { input = input }).GetAwaiter().GetResult();

			static async Task<bool> Check(ParseContext frame)
			{
				// Every path ends in AwaitValidResult. The two early checks skip parsing. The loop
				// returns at the first group that fails its length or hex step. The group matches
				// stop at the first mismatch.
				if (!await await frame)
				{
					frame.AwaitResetValidFlag().GetResult();
				}
				else if (!await await frame.AwaitSplitInput().GetResult())
				{
					frame.AwaitClearValidFlagAfterCount().GetResult();
				}
				else
				{
					await frame.AwaitAllocateNumbers().GetResult();
					while (await frame.AwaitIndexInRange().GetResult())
					{
						if (!await frame.AwaitGroupLength().GetResult())
						{
							frame.AwaitClearValidFlagBeforeParse().GetResult();
							return frame.AwaitValidResult().GetResult();
						}
						if (!await frame.AwaitParseHexGroup().GetResult())
						{
							frame.AwaitClearValidFlagAfterParse().GetResult();
							return frame.AwaitValidResult().GetResult();
						}
						frame.AwaitIncrementIndex().GetResult();
					}
					if (!await frame.AwaitFirstGroupMatch().GetResult())
					{
						frame.AwaitClearValidFlagAfterFirst().GetResult();
					}
					else if (!await frame.AwaitSecondGroupMatch().GetResult())
					{
						frame.AwaitClearValidFlagAfterSecond().GetResult();
					}
					else if (!await frame.AwaitThirdGroupMatch().GetResult())
					{
						frame.AwaitClearValidFlagAfterThird().GetResult();
					}
					else
					{
						// The fourth step's own result is ignored, because the answer comes from
						// AwaitValidResult.
						frame.AwaitFourthGroupMatch().GetResult();
					}
				}
				return frame.AwaitValidResult().GetResult();
			}
		}

		internal static int Compute(int index)
		{
			return Run(new StateMachineFrame { index = index }).GetAwaiter().GetResult();

			static async Task<int> Run(StateMachineFrame frame)
			{
				// The do–while runs the sum chain before the first limit test, so the body runs
				// once even if the limit step is false from the start.
				await await await frame;
				do
				{
					await await await frame.ToSumAwaiter().GetResult();
				}
				while (await frame.ToLimitAwaiter().GetResult());
				frame.ToCopyAwaiter().GetResult();
				return frame.ToValueAwaiter().GetResult();
			}
		}

		internal static string GetFlag(byte[] key)
		{
			return Decrypt(new DecryptFrame { key = key }).GetAwaiter().GetResult();

			static async Task<string> Decrypt(DecryptFrame frame)
			{
				// Each pass with a true length step does one xor step. Decoding and text
				// conversion run once, after the loop.
				await await frame;
				while (await frame.ToLengthAwaiter().GetResult())
				{
					await frame.ToXorAwaiter().GetResult();
				}
				frame.ToDecodeAwaiter().GetResult();
				return frame.ToTextAwaiter().GetResult();
			}
		}
	}
}
