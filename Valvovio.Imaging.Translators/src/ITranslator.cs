/*
 * Base contract of every translator, exposing the two frame counts FramesFromStart and
 * FramesFromEnd.
 */
namespace Valvovio.Imaging.Translators
{
	public interface ITranslator
	{
		int FramesFromStart { get; }
		int FramesFromEnd { get; }
	}
}
