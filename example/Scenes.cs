using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CinematicEffects;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Plays the engine's part of loading a scene: builds the objects that each scene would hold, with
/// the settings the scene would give them. Missing art (materials, sounds, pictures) is blank.
/// </summary>
public static class Scenes
{
	public static GameObject Make(string name, Transform parent, Vector3 localPosition, params Type[] types)
	{
		GameObject go = new GameObject(name, types);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	static T Ui<T>(string name, Transform canvas) where T : Component
	{
		return Make(name, canvas, Vector3.zero, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	static SphereCollider Sphere(string name, Transform parent, Vector3 localPosition, float radius)
	{
		SphereCollider sphere = Make(name, parent, localPosition, typeof(SphereCollider)).GetComponent<SphereCollider>();
		sphere.radius = radius;
		return sphere;
	}

	public static GameObject Server()
	{
		GameObject go = new GameObject("Server");
		Server server = go.AddComponent<Server>();
		server.txtData = Ui<Text>("txtData", null);
		server.txtLog = Ui<Text>("txtLog", null);
		server.txtPPS = Ui<Text>("txtPPS", null);
		GameObject turning = Make("Car2", null, new Vector3(20, 0, 0), typeof(RotateObject));
		RotateObject rotate = turning.GetComponent<RotateObject>();
		rotate.yRotate = true;
		rotate.speed = 45;
		server.tCars = new Transform[] { Make("Car1", null, Vector3.zero).transform, turning.transform };
		return go;
	}

	public static void Bots(int count)
	{
		for (int i = 0; i < count; i++)
			Make("Bot" + i, null, Vector3.zero, typeof(SimulatePlayer)).GetComponent<SimulatePlayer>().modeLocal = true;
	}

	public static PingServer Regions(string[] addresses)
	{
		PingServer ping = Make("PingServer", null, Vector3.zero, typeof(PingServer)).GetComponent<PingServer>();
		ping.serverAddresses = addresses;
		return ping;
	}

	/// <summary>The remote players' mech, a prefab.</summary>
	public static GameObject Mech()
	{
		Engine.makingPrefab = true;
		GameObject mech = Make("Mech", null, Vector3.zero, typeof(OtherPlayer), typeof(Animator), typeof(AudioSource), typeof(Rigidbody), typeof(MeshRenderer));
		OtherPlayer other = mech.GetComponent<OtherPlayer>();
		other.myCockpit = Make("Cockpit", mech.transform, new Vector3(0, 3.6f, 0)).transform;
		Sphere("Chest", mech.transform, new Vector3(0, 3.6f, 0), 1.5f);
		Sphere("Legs", mech.transform, new Vector3(0, 1.5f, 0), 1.5f);
		Sphere("Weapon_R", mech.transform, new Vector3(2, 3.6f, 0), 0.8f);
		Sphere("Weapon_L", mech.transform, new Vector3(-2, 3.6f, 0), 0.8f);
		Make("Muzzle", other.myCockpit, new Vector3(2, 0, 1.5f), typeof(ParticleSystem));
		other.burnMat = new Material("burn");
		other.noBurnMat = new Material("noBurn");
		mech.GetComponent<MeshRenderer>().material = other.noBurnMat;
		other.fireSound = new AudioClip();
		other.PrefabExplosion = Make("Explosion", null, Vector3.zero, typeof(ParticleSystem));
		other.prefabEnemyOnRadar = Ui<Image>("EnemyOnRadar", null).gameObject;
		Engine.makingPrefab = false;
		return mech;
	}

	static GameObject Flying(string name, Type script, float radius)
	{
		Engine.makingPrefab = true;
		GameObject go = Make(name, null, Vector3.zero, script);
		go.AddComponent<SphereCollider>().radius = radius;
		Engine.makingPrefab = false;
		return go;
	}

	/// <summary>The game scene: the player's mech with its cockpit, the HUD, a local bot, and the prefabs.</summary>
	public static PlayerControler Game()
	{
		GameObject go = Make("Player", null, Vector3.zero, typeof(PlayerControler), typeof(InputControl), typeof(Rigidbody), typeof(AudioSource));
		go.GetComponent<Rigidbody>().drag = 2;
		PlayerControler player = go.GetComponent<PlayerControler>();
		player.cockpit = Make("Cockpit", go.transform, new Vector3(0, 3.8f, 0)).transform;
		foreach (float side in new float[] { 1.5f, -1.5f })
			Make("Muzzle", player.cockpit, new Vector3(side, -0.5f, 2), typeof(ParticleSystem)).tag = "Muzzle";
		player.pilot = Make("Pilot", player.cockpit, Vector3.zero).transform;
		player.joysticR = Make("JoysticR", player.cockpit, new Vector3(0.3f, -0.5f, 0.5f)).transform;
		player.joysticL = Make("JoysticL", player.cockpit, new Vector3(-0.3f, -0.5f, 0.5f)).transform;
		player.weaponLight = Make("WeaponLight", player.cockpit, new Vector3(2, 0.9f, 3.1f));
		GameObject camera = Make("Camera", player.cockpit, new Vector3(0, 0.5f, 0), typeof(Camera), typeof(Bloom), typeof(AmbientOcclusion), typeof(SunShafts), typeof(FPS), typeof(Printscreen));
		camera.GetComponent<Printscreen>().scale = 1;
		player.effect_bloom = camera.GetComponent<Bloom>();
		player.effect_ao = camera.GetComponent<AmbientOcclusion>();
		player.effect_sun = camera.GetComponent<SunShafts>();
		player.windows = Make("Windows", player.cockpit, new Vector3(0, 0, 1), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		player.glass = new Material[5];
		for (int i = 0; i < 5; i++) player.glass[i] = new Material("glass" + i);
		player.legs = Make("Legs", go.transform, Vector3.zero).transform;
		player.hitSound = new AudioClip();
		player.fireSound = new AudioClip();
		player.walkEngine = new AudioClip();

		Transform canvas = Make("Canvas", null, Vector3.zero, typeof(RectTransform)).transform;
		player.canvasGUI = canvas.gameObject;
		player.txtMessage = Ui<Text>("txtMessage", canvas);
		player.txtInput = Ui<Text>("txtInput", canvas);
		player.txtOuput = Ui<Text>("txtOuput", canvas);
		player.imgChest = Ui<Image>("imgChest", canvas);
		player.imgLegs = Ui<Image>("imgLegs", canvas);
		player.imgWeaponR = Ui<Image>("imgWeaponR", canvas);
		player.imgWeaponL = Ui<Image>("imgWeaponL", canvas);
		Image[] status = { player.imgChest, player.imgLegs, player.imgWeaponR, player.imgWeaponL };
		for (int i = 0; i < status.Length; i++)
		{
			positionImage place = status[i].gameObject.AddComponent<positionImage>();
			place.posX = 40 + 40 * i;
			place.posY = 60;
			place.tailleX = place.tailleY = 32;
			place.respectRatio = true;
		}
		player.imgGraph1 = Ui<RectTransform>("imgGraph1", canvas);
		player.imgGraph2 = Ui<Image>("imgGraph2", canvas).GetComponent<RectTransform>();
		player.imgGraph2.gameObject.AddComponent<PictureEffect>().type = 1;
		player.imgGraph3 = Ui<RectTransform>("imgGraph3", canvas);
		player.imgGraph4 = Ui<RectTransform>("imgGraph4", canvas);
		player.imgAngle = Ui<RectTransform>("imgAngle", canvas);
		player.imgRadar = Ui<RectTransform>("imgRadar", canvas);
		player.screenRadar = Ui<RectTransform>("screenRadar", canvas);
		player.fade = Ui<Image>("imgFade", canvas);
		player.imgFade = player.fade.gameObject;
		player.redLight = Ui<Image>("redLight", canvas).gameObject;
		player.criticalDamage = Ui<Text>("criticalDamage", canvas).gameObject;

		Make("prefabBot", null, new Vector3(240, 6, 300), typeof(BotControler), typeof(SphereCollider)).GetComponent<SphereCollider>().radius = 3;

		player.prefabMech = Mech();
		player.prefabDrone = Flying("Drone", typeof(DroneOnServer), 1);
		player.prefabDrone.tag = "Drone";
		player.prefabMissile = Flying("Missile", typeof(MissileControler), 0.3f);
		player.prefabMissileFromServer = Flying("MissileFromServer", typeof(Tracer), 0.3f);
		player.prefabMissileFromServer.GetComponent<Tracer>().speed = 1;
		player.tracer = Flying("Tracer", typeof(Tracer), 0.05f).transform;
		Engine.makingPrefab = true;
		player.metalImpact = Make("MetalImpact", null, Vector3.zero, typeof(ParticleSystem));
		Engine.makingPrefab = false;
		return player;
	}
}
