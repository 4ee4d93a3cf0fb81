/*
 * Xunit tests for single game scripts. Each test clears the engine's scene, builds objects
 * carrying the script under test and sets its public fields. It then steps frames at 60 a second
 * and checks positions, scales, files, animator values or materials. Make builds a bare object
 * named after the script, and Mech builds a network mech beside a radar object.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScriptTests
{
	/// <summary>
	/// T is appended to the extra component types, so the object gets the script plus what it
	/// needs, such as a collider or a RectTransform.
	/// </summary>
	static T Make<T>(params System.Type[] types) where T : Component
	{
		return Scenes.Make(typeof(T).Name, null, Vector3.zero, types.Append(typeof(T)).ToArray()).GetComponent<T>();
	}

	[Fact]
	public void TracerFliesAlongItsFacingAndDiesPastItsRange()
	{
		Engine.Clear();
		Tracer tracer = Make<Tracer>(typeof(SphereCollider));
		tracer.transform.rotation = Quaternion.Euler(0, 90, 0);
		tracer.maxDistance = 10;
		Play.Frames(6);
		Vector3 p = tracer.transform.position;
		// Yaw 90 points the tracer along +x, so after 6 frames (a tenth of a second) it has moved
		// between 1 and 2 along x and not at all along z.
		Assert.True(p.x > 0.99f && p.x < 2.01f && System.Math.Abs(p.z) < 0.01f);
		Play.Frames(60);
		// Unity's == null is true for destroyed objects, so this checks the tracer was removed
		// within the following second.
		Assert.True(tracer == null);
	}

	[Fact]
	public void RotateObjectTurnsAtItsSpeed()
	{
		Engine.Clear();
		RotateObject car = Make<RotateObject>();
		car.yRotate = true;
		car.speed = 45;
		Play.Frames(60);
		// 60 frames are one second, so speed 45 should give about 45 degrees of yaw.
		Assert.InRange(car.transform.eulerAngles.y, 44, 46);
	}

	[Fact]
	public void PictureEffectPulsesTheWidthBetweenItsBounds()
	{
		Engine.Clear();
		PictureEffect pulse = Make<PictureEffect>(typeof(RectTransform), typeof(Image));
		pulse.type = 1;
		Play.Frames(201);
		Assert.InRange(pulse.transform.localScale.x, 2.98f, 3.02f);
		Play.Frames(100);
		Assert.InRange(pulse.transform.localScale.x, 1.97f, 2.03f);
	}

	[Fact]
	public void PositionImageScalesToTheScreen()
	{
		Engine.Clear();
		Screen.width = 1600;
		Screen.height = 1440;
		positionImage[] images = { Make<positionImage>(typeof(RectTransform)), Make<positionImage>(typeof(RectTransform)) };
		foreach (positionImage image in images)
		{
			image.posX = 100;
			image.posY = 40;
			image.tailleX = 30;
			image.tailleY = 20;
		}
		images[0].respectRatio = true;
		Play.Frames(1);
		Screen.width = 1024;
		Screen.height = 768;
		// The screen changes only after the frame, so these values come from 1600x1440. There x is
		// scaled by 2 and y by 3 (posX 100 gives 200, tailleY 20 gives 60), while respectRatio
		// scales both sizes by 2.
		Assert.Equal(new Vector2(60, 40), ((RectTransform)images[0].transform).sizeDelta);
		Assert.Equal(new Vector2(60, 60), ((RectTransform)images[1].transform).sizeDelta);
		Assert.True(images[1].transform.position == new Vector3(200, 120, 0));
	}

	[Fact]
	public void PrintscreenWritesOnYAndIsOffOnAndroid()
	{
		Engine.Clear();
		Make<Printscreen>();
		Input.held.Add(KeyCode.Y);
		Play.Frames(1);
		Assert.True(File.Exists(Time.time + ".png"));
		Application.platform = RuntimePlatform.Android;
		Assert.False(Make<Printscreen>().enabled);
		// The platform is static, so it is restored for the tests that run later.
		Application.platform = RuntimePlatform.LinuxPlayer;
	}

	static OtherPlayer Mech(Vector3 at)
	{
		Engine.Clear();
		Scenes.Make("screenRadar", null, Vector3.zero, typeof(RectTransform));
		PlayerControler.myPos = Vector3.zero;
		return Object.Instantiate(Scenes.Mech(), at, Quaternion.identity).GetComponent<OtherPlayer>();
	}

	[Fact]
	public void OtherPlayerAnimatesEachMovementAfterTheGap()
	{
		OtherPlayer other = Mech(Vector3.zero);
		Animator anim = other.GetComponent<Animator>();
		// movement code, then Speed and Turn once the 0.5 s gap is over
		int[,] moves = { { 1, 1, 0 }, { 2, 2, 0 }, { 3, -1, 0 }, { 4, 0, 1 }, { 5, 0, -1 }, { 0, 0, 0 } };
		for (int i = 0; i < moves.GetLength(0); i++)
		{
			other.movement = moves[i, 0];
			Play.Frames(6);
			// only idle, and walking on to running, come without the gap
			bool straight = i < 2 || moves[i, 0] == 0;
			Assert.Equal(straight ? moves[i, 1] : 0, anim.GetInteger("Speed"));
			Assert.Equal(straight ? moves[i, 2] : 0, anim.GetInteger("Turn"));
			// 36 frames in all is 0.6 s, past the 0.5 s gap, so every move now shows its values.
			Play.Frames(30);
			Assert.Equal(moves[i, 1], anim.GetInteger("Speed"));
			Assert.Equal(moves[i, 2], anim.GetInteger("Turn"));
		}
		other.movement = 9;
		Play.Frames(2);
		Assert.Same(other.burnMat, other.GetComponent<MeshRenderer>().material);
	}

	[Fact]
	public void OtherPlayerShowsOnRadarWithinRangeAndBurnsWhenDead()
	{
		OtherPlayer other = Mech(new Vector3(100, 0, 50));
		Transform radar = GameObject.Find("screenRadar").transform;
		Play.Frames(5);
		Image[] blips = radar.GetComponentsInChildren<Image>();
		Assert.Single(blips);
		// The blip sits at a tenth of the mech's x and z offset from myPos, so (100, 50) gives
		// (10, 5).
		Assert.True(blips[0].transform.localPosition == new Vector3(10, 5, 0));
		other.transform.position = new Vector3(0, 0, 401);
		Play.Frames(6);
		Assert.Empty(radar.GetComponentsInChildren<Image>());

		other.life = 0;
		Play.Frames(10);
		Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Explosion");
		Assert.Same(other.burnMat, other.GetComponent<MeshRenderer>().material);
		other.life = 100;
		Play.Frames(2);
		Assert.Same(other.noBurnMat, other.GetComponent<MeshRenderer>().material);
	}
}
