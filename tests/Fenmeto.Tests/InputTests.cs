/*
 * Checks that input recorded through InputInterface, saved to a string and loaded back, replays
 * the same readings frame by frame. Each frame is turned into one string, so a live run and its
 * playback can be compared string by string. Saved data with another version tag is refused on
 * load.
 */
using System.Collections.Generic;
using System.Linq;
using Backpack;
using UnityEngine;
using Xunit;

public class InputTests : SceneTest
{
	static string Frame()
	{
		Engine.Step(0.02f);
		InputInterface.Update();
		// The first four characters are Space held, pressed this frame, released this frame, and
		// mouse button 0 held. Then come the mouse position and the Horizontal axis with its raw
		// value. For example, "KD--@100,200 0/0" is Space going down with the mouse at 100,200.
		return string.Format("{0}{1}{2}{3}@{4:0.##},{5:0.##} {6}/{7}", InputInterface.GetKey(KeyCode.Space) ? "K" : "-", InputInterface.GetKeyDown(KeyCode.Space) ? "D" : "-",
			InputInterface.GetKeyUp(KeyCode.Space) ? "U" : "-", InputInterface.GetMouseButton(0) ? "M" : "-", InputInterface.mousePosition.x, InputInterface.mousePosition.y,
			InputInterface.GetAxis("Horizontal"), InputInterface.GetAxisRaw("Horizontal"));
	}

	[Fact]
	public void RecordedInputPlaysBackAtItsFrameOffsets()
	{
		Locator.Register(ScriptableObject.CreateInstance<GameConfig>());
		InputInterface.Init();
		InputInterface.GetKeyDown(KeyCode.Space);
		InputInterface.GetKeyUp(KeyCode.Space);
		var live = new List<string>();
		InputInterface.StartRecordInput();
		Input.SetMousePosition(new Vector3(100f, 200f, 0f));
		live.Add(Frame());
		live.Add(Frame());
		Input.SetKey(KeyCode.Space, true);
		live.Add(Frame());
		Input.SetMouseButton(0, true);
		Input.SetMousePosition(new Vector3(300f, 50f, 0f));
		Input.SetAxis("Horizontal", 0.5f, 1f);
		live.Add(Frame());
		Input.SetKey(KeyCode.Space, false);
		live.Add(Frame());
		Input.SetMouseButton(0, false);
		Input.SetAxis("Horizontal", 0f, 0f);
		var saved = InputInterface.SaveRecordInputsByString();
		Assert.Equal(new[] { "----@100,200 0/0", "----@100,200 0/0", "KD--@100,200 0/0", "K--M@300,50 0.5/1", "--UM@300,50 0.5/1" }, live);

		var keyframes = InputInterface.LoadRecordInputsFromString(saved);
		// Keyframes fall only where something changed: 0 (start position), 2 (Space down), 3
		// (button, position and axis) and 4 (Space up). Frame 1 repeats frame 0 and adds none.
		Assert.Equal(new[] { 0, 2, 3, 4 }, keyframes.Select(k => k.updateCnt));
		Input.SetMousePosition(new Vector3(7f, 7f, 0f));
		Assert.Equal("----@7,7 0/0", Frame());
		var ended = 0;
		InputInterface.StartPlayInput(keyframes, true, () => ended++);
		var played = Enumerable.Range(0, 18).Select(i => Frame()).ToList();
		// The checked window shows live input still at 7,7, then the recorded readings, then one
		// frame with the button and axis released while the mouse stays at 300,50.
		Assert.Equal(new[] { "----@7,7 0/0", "----@100,200 0/0", "KD--@100,200 0/0", "K--M@300,50 0.5/1", "--UM@300,50 0.5/1", "----@300,50 0/0" }, played.Skip(10).Take(6));
		Assert.Equal(1, ended);
		Assert.False(InputInterface.isPlayingInput);
		Assert.Equal("----@7,7 0/0", played.Last());
		// The same keyframes play the same again.
		InputInterface.StartPlayInput(keyframes, true, () => ended++);
		Assert.Equal(played, Enumerable.Range(0, 18).Select(i => Frame()));
		Assert.Equal(2, ended);

		// CUR_VERSION is put back before loading, so only the saved data carries the other tag.
		InputInterface.CUR_VERSION = "InputInterface000";
		var other = InputInterface.SaveRecordInputsByString();
		InputInterface.CUR_VERSION = InputInterface.VERSION_001;
		Assert.Null(InputInterface.LoadRecordInputsFromString(other));
	}
}
