/*
 * Runs a real GameEnvironment to test the game loop: the update count and IsRunning around
 * Terminate, pacing at a low frame rate, and ending on an SDL quit event. It also covers the
 * duration, delay and interval cases of Input.IsPressed and image loading through the texture
 * factory. CountingGame counts its updates and calls Terminate on the third one.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using StarEngine;
using StarEngine.Core;
using StarEngine.Sdl;
using Xunit;

// SDL, the game environment and Ruby allow one user at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameEnvironmentTests
{
	class CountingGame : IGame
	{
		public int Updates;
		public bool RunningInUpdate;
		public int FramesPerSecond = 60;
		public string Title { get { return "テスト"; } }
		public int Fps { get { return this.FramesPerSecond; } }

		public void Update(IGameEnvironment environment)
		{
			this.Updates++;
			this.RunningInUpdate = environment.IsRunning;
			// Terminating inside the third update makes Run return after exactly three updates.
			if (this.Updates == 3)
				environment.Terminate();
		}
	}

	[Fact]
	public void RunUpdatesTheGameUntilTerminate()
	{
		using (GameEnvironment environment = GameEnvironment.Create(WindowType.Window))
		{
			// A second Create while one environment is still alive throws
			// InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => GameEnvironment.Create(WindowType.Window));

			CountingGame game = new CountingGame();
			environment.Run(game);

			Assert.Equal(3, game.Updates);
			Assert.True(game.RunningInUpdate);
			Assert.False(environment.IsRunning);
		}
	}

	[Fact]
	public void RunKeepsAFrameRateBelowTen()
	{
		using (GameEnvironment environment = GameEnvironment.Create(WindowType.Window))
		{
			// At 5 frames per second each frame takes 200 ms, so three frames take about 600 ms,
			// inside the 500 to 1500 ms bounds.
			CountingGame game = new CountingGame { FramesPerSecond = 5 };
			Stopwatch watch = Stopwatch.StartNew();
			// Run goes on a background thread so that Join can give up after 5 seconds instead of
			// hanging the test run.
			Thread loop = new Thread(() => environment.Run(game)) { IsBackground = true };
			loop.Start();

			Assert.True(loop.Join(5000));
			Assert.Equal(3, game.Updates);
			Assert.InRange(watch.ElapsedMilliseconds, 500, 1500);
		}
	}

	/// <summary>
	/// Binds straight to the Linux SDL 1.2 shared library, which this test therefore needs.
	/// </summary>
	[DllImport("libSDL-1.2.so.0")]
	static extern int SDL_PushEvent(ref Sdl.SDL.SDL_Event sdlEvent);

	[Fact]
	public void RunEndsOnAQuitEventBehindOtherEvents()
	{
		using (GameEnvironment environment = GameEnvironment.Create(WindowType.Window))
		{
			Sdl.SDL.SDL_Event sdlEvent = new Sdl.SDL.SDL_Event { type = 24 };  // SDL_USEREVENT
			// Twenty user events sit ahead of the quit event, so the loop has to drain the queue
			// to reach it; the test expects exactly one update.
			for (int i = 0; i < 20; i++)
				SDL_PushEvent(ref sdlEvent);
			sdlEvent.type = (byte)Sdl.SDL.SDL_EventType.SDL_QUIT;
			SDL_PushEvent(ref sdlEvent);

			CountingGame game = new CountingGame();
			environment.Run(game);

			Assert.Equal(1, game.Updates);
		}
	}

	[Fact]
	public void IsPressedFollowsDurationDelayAndInterval()
	{
		// Input.IsPressed is static, so these cases need no SDL environment.
		Assert.False(Input.IsPressed(0, 1, 10, 2));
		Assert.True(Input.IsPressed(100, -1, 10, 2));
		Assert.False(Input.IsPressed(1, 0, 10, 2));
		Assert.True(Input.IsPressed(1, 1, 10, 2));
		Assert.False(Input.IsPressed(11, 1, 10, 2));
		Assert.True(Input.IsPressed(12, 1, 10, 2));
		Assert.False(Input.IsPressed(13, 1, 10, 2));
		Assert.True(Input.IsPressed(15, 1, 10, 2));
		Assert.False(Input.IsPressed(2, 1, -1, 2));
		Assert.False(Input.IsPressed(12, 1, 10, -1));
	}

	[Fact]
	public void TextureFactoryLoadsAnImageFile()
	{
		// System.Drawing writes a 5 by 3 PNG for SDL_image to load.
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
		using (Bitmap bitmap = new Bitmap(5, 3))
			bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);

		using (GameEnvironment environment = GameEnvironment.Create(WindowType.Window))
		{
			// The cast relies on the SDL factory returning Texture, which exposes the raw surface.
			Texture texture = (Texture)environment.TextureFactory.Load(path);
			// SDL_Surface: w at offset 16 and h at 20 on 64-bit systems.
			Assert.Equal(5, Marshal.ReadInt32(texture.SdlSurface, 16));
			Assert.Equal(3, Marshal.ReadInt32(texture.SdlSurface, 20));

			// A missing file makes IMG_Load fail, and Texture turns that failure into
			// StarEngineException.
			Assert.Throws<StarEngineException>(() => environment.TextureFactory.Load(path + ".missing"));
		}
	}
}
