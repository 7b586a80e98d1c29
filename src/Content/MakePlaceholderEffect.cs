// Writes AdditiveSpriteShader.xnb, the placeholder effect of PGParticleSystem: effects can't be compiled
// on Linux without Wine, so it wraps the OpenGL bytecode of MonoGame's own sprite effect in an .xnb.
// Run from this folder: dotnet run MakePlaceholderEffect.cs
#:package MonoGame.Framework.DesktopGL@3.8.3
using System.IO;
using System.Text;

Stream lResource = typeof(Microsoft.Xna.Framework.Game).Assembly.GetManifestResourceStream(
    "Microsoft.Xna.Framework.Platform.Graphics.Effect.Resources.SpriteEffect.ogl.mgfxo");
MemoryStream lBytecode = new MemoryStream();
lResource.CopyTo(lBytecode);

MemoryStream lFile = new MemoryStream();
BinaryWriter lWriter = new BinaryWriter(lFile, Encoding.UTF8);
lWriter.Write(Encoding.ASCII.GetBytes("XNBd"));
// Format version 5 with flag byte 0, so the content is stored uncompressed.
lWriter.Write((byte)5);
lWriter.Write((byte)0);
lWriter.Write(0);                                   // total size, set below
lWriter.Write7BitEncodedInt(1);                     // readers
lWriter.Write("Microsoft.Xna.Framework.Content.EffectReader");
lWriter.Write(0);                                   // reader version
lWriter.Write7BitEncodedInt(0);                     // shared resources
// Index 1 picks the first reader, since index 0 stands for a null asset.
lWriter.Write7BitEncodedInt(1);                     // reader index of the asset
lWriter.Write((int)lBytecode.Length);
lWriter.Write(lBytecode.ToArray());
// The size field starts at offset 6, after the 4 magic bytes, the version and the flags.
lWriter.Seek(6, SeekOrigin.Begin);
lWriter.Write((int)lFile.Length);
File.WriteAllBytes("AdditiveSpriteShader.xnb", lFile.ToArray());
