using RoR2;
using UnityEngine;

namespace BackupSquad
{
    /// <summary>
    /// Draws the shield quad and moves the camera while the Enforcer is shielding.
    /// </summary>
    public class EnforcerComponent : MonoBehaviour
    {
        public bool isShielding;
        bool wasShielding;
		public Vector3 aimRay;
		float timer;
		public HealthComponent myHealth;

		GameObject myShield;
		Texture texShield;
		Vector3 baseCameraPos;

		public void Awake()
		{
			this.wasShielding = false;
			// Saved so that lowering the shield can put the camera back.
			baseCameraPos = GetComponent<CameraTargetParams>().idealLocalCameraPos;

			// The shield is a thin cube on the no-collision layer, so it is visual only. It stays
			// hidden until the shield is raised.
			myShield = GameObject.CreatePrimitive(PrimitiveType.Cube);
			myShield.layer = LayerIndex.noCollision.intVal;
			myShield.transform.localScale = new Vector3(1.75f, 2f, 0.01f);
			myShield.SetActive(false);


			print("Creating texture");
			Color32[] shieldColors = { Color.clear, new Color(.35f, .7f, 1f, 0.1f), new Color(.4f, .8f, 1f, 0.2f), new Color(.45f, .9f, 1, 0.3f), new Color(.5f, 1f, 1f, 0.4f) };
			Texture2D shieldTexture = new Texture2D(16, 16, TextureFormat.ARGB32, mipChain:true);
			shieldTexture.filterMode = FilterMode.Trilinear;
			shieldTexture.wrapMode = TextureWrapMode.Repeat;
			int x = 0;
			int y = 0;
			while(y < 16)
            {
				x = 0;
				while (x < 16)
				{
					//starting top left, going right, moving down a row when reached 16 pixels
					shieldTexture.SetPixel(x, Mathf.Abs(y - 15), shieldColors[Random.Range(0, shieldColors.Length)]);

					x++;
				}
				y++;
            }
			shieldTexture.Apply();

			texShield = shieldTexture;

			print("Texture created, applying...");
			
			myShield.GetComponent<MeshRenderer>().material.SetTexture("MyShieldTexture", texShield);
			myShield.GetComponent<MeshRenderer>().material.mainTexture = texShield;

			AnimateShaderAlpha shieldAlpha = myShield.AddComponent<AnimateShaderAlpha>();

			// Alpha rises linearly from 0.3 to 0.7 over 1000 time units, and the animation starts
			// at 100.
			shieldAlpha.alphaCurve = AnimationCurve.Linear(0, .3f, 1000, .7f);
			shieldAlpha.destroyOnEnd = false;
			shieldAlpha.disableOnEnd = false;
			shieldAlpha.time = 100;
			shieldAlpha.timeMax = 1000;
			print("Somehow this part of the code worked????");


			print("Texture applied!");
		}



		public void Update()
		{
			if (isShielding)
			{
				// While shielding, the camera moves to a closer over-the-shoulder spot; FixedUpdate
				// puts it back when the shield is lowered.
				GetComponent<CameraTargetParams>().idealLocalCameraPos.x = 2f;
				GetComponent<CameraTargetParams>().idealLocalCameraPos.y = -1.5f;
				GetComponent<CameraTargetParams>().idealLocalCameraPos.z = -5f;

				myShield.transform.position = transform.position + GetComponent<CharacterDirection>().forward * 1.5f + Vector3.up *.75f;
				myShield.transform.rotation = Quaternion.LookRotation(GetComponent<CharacterDirection>().forward);

				Ray aimRay = GetComponent<CharacterBody>().inputBank.GetAimRay();
				Vector3 val = aimRay.direction;
				// Removing the vertical part keeps the body upright while it follows the aim.
				val.y = 0f;
				GetComponent<CharacterDirection>().forward = val;
			}
		}

        public void FixedUpdate()
		{
			// timer is a float, so timer / 60 and timer / 41 are float divisions and the texture
			// offset changes smoothly.
			timer++;




			if (isShielding)
			{
				// wasShielding makes the shield's SetActive calls happen only on a change, not on
				// every tick.
				if (!wasShielding)
				{
					wasShielding = true;
					myShield.SetActive(true);

				}

				myShield.GetComponent<MeshRenderer>().material.mainTextureOffset = new Vector2(Mathf.Sin(timer / 60), Mathf.Cos(timer / 41));
			}
			else
			{
				if (wasShielding)
				{
					wasShielding = false;
					myShield.SetActive(false);
					GetComponent<CameraTargetParams>().idealLocalCameraPos = baseCameraPos;
				}

			}
		}

		public void OnDestroy()
		{
			// The shield cube is not a child of the body, so it goes with the body here.
			Destroy(myShield);
		}
    }
}
