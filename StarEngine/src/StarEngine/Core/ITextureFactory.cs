/*
 * Makes textures, either blank at a given size or loaded from a file.
 */
using System.Drawing;

namespace StarEngine.Core
{
	public interface ITextureFactory
	{
		ITexture Create(Size size);

		ITexture Load(string path);
	}
}
