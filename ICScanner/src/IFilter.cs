/*
 * Contract for a frame filter: copies src to dest, with an on/off flag.
 */
using TIS.Imaging;
namespace ICScanner
{
	public interface IFilter
	{
		void Transform(IFrame src, IFrame dest);
		bool Enabled { get; set; }
	}
}
