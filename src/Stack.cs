/*
 * Runs a tile-stacking game on one Unity component. Each frame, a tile swings along X or Z above
 * the last placed tile. A left click trims the tile to its overlap with the one below, sends the
 * cut-off part falling as a pooled rubble cube, then spawns a copy one unit higher on the other
 * axis. Shared fields (stackBounds, prevPosition, highCount, comboCount, isMovingOnX) carry each
 * placement's result into the next. A miss that leaves no width or depth ends the run, pulls the
 * camera out and stores the high score. The menu buttons call ToGame and ShowMainMenu.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Stack : MonoBehaviour {
	private const string PREF_HIGHSCORE = "highscore";
	private const int LEFT_MOUSE_BUTTON = 0;

	/// <summary>
	/// Full width and depth of a fresh tile; grown tiles are clamped back to it.
	/// </summary>
	private const float BOUND_SIZE = 3.5f;
	private const float BOUND_GROW = 0.25f;
	/// <summary>
	/// Perfect placements in a row needed before each further perfect one widens the tile by
	/// BOUND_GROW.
	/// </summary>
	private const int COMBO_GROW = 7;
	private const float CAMERA_MOVING_SPEED = 5f;
	private const float INIT_TILE_SPEED = 2f;
	private const float DESTROY_DELAY = 2f;
	private const int MAX_PARTICLES = 30;

	public Text highScore;
	public Text scoreText;
	public GameObject mainMenuPanel;
	public GameObject endScreenPanel;
	public Camera mainCamera;
	public GameObject foundation;
	public GameObject backgroundPlane;
	public Color32[] gameColors;
	public Material stackMaterial;
	public Material backgroundMaterial;
	public ParticleSystem[] particles;
	public ParticleSystem backgroundParticles;
	public AudioSource audioSource;
	public AudioClip[] audios;
	public AudioClip cutSound;
	public AudioClip growSound;

	private bool isGameOver;
	private GameObject currentTile;
	private Vector3 initCameraPosition;
	private Vector3 initBackgroundParticlesPosition;
	private Vector3 stackBounds;
	private Vector3 prevPosition;
	/// <summary>
	/// Target that UpdateCamera eases toward; SpawnTile raises it one unit per placed tile.
	/// </summary>
	private Vector3 newCameraPosition;

	// Camera and tile settings
	private float errorMargin = 0.18f;

	private float initCameraSize;
	private float tileSpeed = INIT_TILE_SPEED;
	private int rubbleIndex;
	private Transform currTransform;
	private ArrayList stack;

	// Some game sugar here
	private int colorIndex;

	private Color32 currColor;
	private int highCount;
	private int comboCount;
	private bool isMovingOnX;
	private float tileTransition;
	private float comboSpeed;
	private float highSpeed;
	private GameObject[] rubbles;
	private bool isShowingFullAd;

	/// <summary>
	/// Turns off vsync so that the 60 fps target set here governs the frame rate.
	/// </summary>
	private void Awake() {
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 60;
	}

	/// <summary>
	/// Camera and particle start values are captured before any game so that InitGame can restore
	/// them on every restart. The foundation gets the colour for colorIndex 0.
	/// </summary>
	private void Start() {
		initCameraPosition = mainCamera.transform.position;
		initBackgroundParticlesPosition = backgroundParticles.transform.position;
		initCameraSize = mainCamera.orthographicSize;

		stack = new ArrayList();
		CreateRubbles();
		FitBackgroundToCamera();
		ColorMesh(foundation.GetComponent<MeshFilter>().mesh, GetTileColor());
		ShowMainMenu();
	}

	private void Update() {
		// A first Escape shows the full ad and a second one quits; any click in between clears the
		// flag, so two separate presses are needed again.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (isShowingFullAd) {
				AdManager.Instance.Destroy();
				Application.Quit();
			} else {
				AdManager.Instance.ShowFullAd();
				isShowingFullAd = true;
			}
		}
		if (isGameOver) {
			return;
		}

		if (Input.GetMouseButtonDown(LEFT_MOUSE_BUTTON)) {
			isShowingFullAd = false;
			// PlaceTile works at the current highCount, so the count rises only after it.
			// CalcSpeed then reads the comboCount that PlaceTile just updated.
			if (PlaceTile()) {
				// Move camera a little up
				highCount++;
				CalcSpeed();

				SpawnTile();
				scoreText.text = highCount.ToString();
			} else {
				// GAME OVER
				GameEnd();
			}
		}
		MoveTile();

		UpdateCamera();
	}

	/// <summary>
	/// Builds the three physics cubes that CreateRubble reuses in turn, so a cut never allocates a
	/// new object.
	/// </summary>
	private void CreateRubbles() {
		GameObject rubbleA = GameObject.CreatePrimitive(PrimitiveType.Cube);
		rubbleA.AddComponent<Rigidbody>();
		rubbleA.GetComponent<MeshRenderer>().material = stackMaterial;

		GameObject rubbleB = GameObject.CreatePrimitive(PrimitiveType.Cube);
		rubbleB.AddComponent<Rigidbody>();
		rubbleB.GetComponent<MeshRenderer>().material = stackMaterial;

		GameObject rubbleC = GameObject.CreatePrimitive(PrimitiveType.Cube);
		rubbleC.AddComponent<Rigidbody>();
		rubbleC.GetComponent<MeshRenderer>().material = stackMaterial;

		rubbles = new GameObject[] { rubbleA, rubbleB, rubbleC };
		InitRubblePosition();
	}

	public void ShowMainMenu() {
		isGameOver = true;

		mainMenuPanel.SetActive(true);
		endScreenPanel.SetActive(false);
		scoreText.enabled = false;

		highScore.text = "Best " + PlayerPrefs.GetInt(PREF_HIGHSCORE);
		highScore.enabled = true;
	}

	public void ToGame() {
		AdManager.Instance.HideBanner();

		InitGame();
		FitBackgroundToCamera();

		isGameOver = false;
		scoreText.enabled = true;
		mainMenuPanel.SetActive(false);
		endScreenPanel.SetActive(false);
		highScore.enabled = false;
	}

	/// <summary>
	/// Switching the last tile to a non-kinematic, gravity-driven body lets it drop off the stack.
	/// </summary>
	private void GameEnd() {
		Rigidbody rigid = currentTile.GetComponent<Rigidbody>();
		rigid.useGravity = true;
		rigid.isKinematic = false;

		isGameOver = true;
		endScreenPanel.SetActive(true);

		InitRubblePosition();
		EndCamera();
		ShowHighscore();

		AdManager.Instance.ShowBanner();
	}

	/// <summary>
	/// Called on every new run. It rebuilds the first tile at the origin with full bounds and puts
	/// camera size and position back to the values captured in Start.
	/// </summary>
	private void InitGame() {
		// Destroy old tiles, with the mesh copy each one made for its colour
		foreach (GameObject stackObject in stack) {
			Destroy(stackObject.GetComponent<MeshFilter>().mesh);
			Destroy(stackObject);
		}
		stack.Clear();

		// Reset high count, tile speed and tile transition
		highCount = 0;
		tileSpeed = INIT_TILE_SPEED;
		comboCount = 0;
		tileTransition = 0f;
		comboSpeed = 0f;
		highSpeed = 0f;
		rubbleIndex = 0;
		// Starts at 1 because Start already used index 0 for the foundation.
		colorIndex = 1;
		isMovingOnX = true;

		scoreText.text = highCount.ToString();

		// Create first tile
		currentTile = GameObject.CreatePrimitive(PrimitiveType.Cube);
		currentTile.GetComponent<MeshRenderer>().material = stackMaterial;
		currentTile.transform.localPosition = new Vector3(0, 0, 0);
		currentTile.transform.localScale = new Vector3(BOUND_SIZE, 1, BOUND_SIZE);
		Rigidbody currentTileRigid = currentTile.AddComponent<Rigidbody>();
		currentTileRigid.isKinematic = true;
		currentTileRigid.useGravity = false;
		stack.Add(currentTile);
		currColor = GetTileColor();
		ColorMesh(currentTile.GetComponent<MeshFilter>().mesh, currColor);

		prevPosition = foundation.transform.localPosition;
		currTransform = currentTile.transform;
		stackBounds = currentTile.transform.localScale;

		// Reset camera
		newCameraPosition = initCameraPosition;
		mainCamera.orthographicSize = initCameraSize;
		backgroundParticles.transform.position = initBackgroundParticlesPosition;
	}

	/// <summary>
	/// Parks the rubble cubes out of view at y = -30, spaced 10 units apart on X.
	/// </summary>
	private void InitRubblePosition() {
		int index = 0;
		foreach (GameObject obj in rubbles) {
			obj.transform.position = new Vector3(10 * index, -30, 0);
			index++;
		}
	}

	private void UpdateCamera() {
		mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, newCameraPosition, CAMERA_MOVING_SPEED * Time.deltaTime);
	}

	/// <summary>
	/// Instantiate copies the tile just placed, trimmed scale included, so each new tile starts as
	/// wide as the one below. It gets a fresh colour and is positioned later by MoveTile.
	/// </summary>
	private void SpawnTile() {
		prevPosition = currentTile.transform.localPosition;

		currentTile = Instantiate(currentTile);
		currentTile.name = "Cube " + highCount;

		currColor = GetTileColor();
		ColorMesh(currentTile.GetComponent<MeshFilter>().mesh, currColor);

		currTransform = currentTile.transform;
		stack.Add(currentTile);

		newCameraPosition = new Vector3(newCameraPosition.x, newCameraPosition.y + 1, newCameraPosition.z);
		SetupBackgroundParticles();
	}

	/// <summary>
	/// A reused cube may still be falling or spinning, so its velocity and rotation are cleared
	/// before it is moved to the cut.
	/// </summary>
	private void CreateRubble(Vector3 position, Vector3 scale) {
		GameObject rubble = rubbles[rubbleIndex];
		Rigidbody rigid = rubble.GetComponent<Rigidbody>();

		rigid.velocity = new Vector3();
		rubble.transform.localRotation = new Quaternion();

		rubble.transform.localPosition = position;
		rubble.transform.localScale = scale;

		ColorMesh(rubble.GetComponent<MeshFilter>().mesh, currColor);

		rubbleIndex++;
		// Cycles 0, 1, 2, so a fourth cut reuses the cube from the first.
		if (rubbleIndex > 2) {
			rubbleIndex = 0;
		}
	}

	/// <summary>
	/// Swings the tile around prevPosition with amplitude BOUND_SIZE * 1.2 = 4.2 while keeping its
	/// height at highCount. Because tileTransition is reset to 0, a new tile starts at x - 4.2 on X
	/// or z + 4.2 on Z.
	/// </summary>
	private void MoveTile() {
		tileTransition += Time.deltaTime * tileSpeed;

		if (isMovingOnX) {
			currTransform.localPosition = new Vector3(prevPosition.x + Mathf.Cos(tileTransition) * -(BOUND_SIZE * 1.2f), highCount, currTransform.localPosition.z);
		} else {
			currTransform.localPosition = new Vector3(currTransform.localPosition.x, highCount, prevPosition.z + Mathf.Cos(tileTransition) * (BOUND_SIZE * 1.2f));
		}
	}

	private bool PlaceTile() {
		if (isMovingOnX) {
			float deltaX = Mathf.Abs(prevPosition.x - currTransform.localPosition.x);

			if (deltaX > errorMargin) {
				comboCount = 0;
				stackBounds.x -= deltaX;

				// A miss wider than the remaining width leaves nothing to stand on; returning
				// false makes Update call GameEnd.
				if (stackBounds.x <= 0) {
					return false;
				}

				audioSource.PlayOneShot(cutSound);

				// Together with the line setting the position, this yields the midpoint of the two
				// centres, which is the centre of the overlap. Example: prev 0, current 1, width
				// 3.5 shrinking to 2.5: middle 0.5, so the tile ends at 0.5 and spans [-0.75,
				// 1.75].
				float middle = prevPosition.x + currTransform.localPosition.x / 2;

				// Cutting down common parts
				currTransform.localScale = new Vector3(stackBounds.x, stackBounds.y, stackBounds.z);
				// Runs before the tile is re-centred, so it uses the unclamped position. In the
				// example above the rubble sits at 1 + 2.5 / 2 = 2.25 with width 1, covering
				// [1.75, 2.75].
				CreateRubble(
					new Vector3(
						(currTransform.localPosition.x > prevPosition.x
							? currTransform.localPosition.x + currTransform.localScale.x / 2
							: currTransform.localPosition.x - currTransform.localScale.x / 2),
						currTransform.localPosition.y,
						currTransform.localPosition.z
					),
					new Vector3(deltaX, stackBounds.y, stackBounds.z)
				);

				currTransform.localPosition = new Vector3(middle - prevPosition.x / 2, currTransform.localPosition.y, currTransform.localPosition.z);
			} else {
				// To make it easy, let's give our users some extra room for their perfect bets
				comboCount++;

				currTransform.localPosition = new Vector3(prevPosition.x, highCount, prevPosition.z);

				SetupParticles();
				EmitParticles();

				if (comboCount >= COMBO_GROW) {
					stackBounds.x += BOUND_GROW;
					// The tile was just snapped to prevPosition, so middle - prevPosition.x / 2
					// equals prevPosition.x.
					float middle = prevPosition.x + currTransform.localPosition.x / 2;

					if (stackBounds.x > BOUND_SIZE) {
						stackBounds.x = BOUND_SIZE;
						currTransform.localPosition = new Vector3(middle - (prevPosition.x / 2), currTransform.localPosition.y, currTransform.localPosition.z);
					} else {
						audioSource.PlayOneShot(growSound);
						currTransform.localPosition = new Vector3(
							currTransform.localPosition.x > 0 ? middle - prevPosition.x / 2 - BOUND_GROW / 2 : middle - prevPosition.x / 2 + BOUND_GROW / 2,
							currTransform.localPosition.y,
							currTransform.localPosition.z
						);
					}

					currTransform.localScale = new Vector3(stackBounds.x, stackBounds.y, stackBounds.z);
				}

				PlayComboSound();
			}
		} else {
			float deltaZ = Mathf.Abs(prevPosition.z - currTransform.localPosition.z);

			if (deltaZ > errorMargin) {
				comboCount = 0;
				stackBounds.z -= deltaZ;

				if (stackBounds.z <= 0) {
					return false;
				}

				audioSource.PlayOneShot(cutSound);

				float middle = prevPosition.z + currTransform.localPosition.z / 2;

				// Cutting down common parts
				currTransform.localScale = new Vector3(stackBounds.x, stackBounds.y, stackBounds.z);
				CreateRubble(
					new Vector3(
						currTransform.localPosition.x,
						currTransform.localPosition.y,
						(currTransform.localPosition.z > prevPosition.z
							? currTransform.localPosition.z + currTransform.localScale.z / 2
							: currTransform.localPosition.z - currTransform.localScale.z / 2)
					),
					new Vector3(stackBounds.x, stackBounds.y, deltaZ)
				);

				currTransform.localPosition = new Vector3(currTransform.localPosition.x, currTransform.localPosition.y, middle - prevPosition.z / 2);
			} else {
				comboCount++;

				currTransform.localPosition = new Vector3(prevPosition.x, highCount, prevPosition.z);

				SetupParticles();
				EmitParticles();

				if (comboCount >= COMBO_GROW) {
					stackBounds.z += BOUND_GROW;
					float middle = prevPosition.z + currTransform.localPosition.z / 2;

					if (stackBounds.z > BOUND_SIZE) {
						stackBounds.z = BOUND_SIZE;
						currTransform.localPosition = new Vector3(currTransform.localPosition.x, currTransform.localPosition.y, middle - (prevPosition.z / 2));
					} else {
						audioSource.PlayOneShot(growSound);
						currTransform.localPosition = new Vector3(
							currTransform.localPosition.x,
							currTransform.localPosition.y,
							currTransform.localPosition.z > 0
								? middle - (prevPosition.z / 2) - BOUND_GROW / 2
								: middle - (prevPosition.z / 2) + BOUND_GROW / 2
						);
					}

					currTransform.localScale = new Vector3(stackBounds.x, stackBounds.y, stackBounds.z);
				}

				PlayComboSound();
			}
		}

		isMovingOnX = !isMovingOnX;
		tileTransition = 0f;

		return true;
	}

	private void EndCamera() {
		// Integer division happens before the float conversion. Example: highCount 7 gives 17 / 2
		// = 8, so size 6; if that is not above the current size, 5.9 is used. The camera height
		// becomes 8 + 20/3.
		float tileCount = (highCount + 10) / 2;
		float orthographicSize = tileCount * 0.75f;
		mainCamera.orthographicSize = orthographicSize > mainCamera.orthographicSize ? orthographicSize : 5.9f;

		Vector3 position = mainCamera.transform.position;
		mainCamera.transform.position = new Vector3(position.x, tileCount + 20f / 3, position.z);
		FitBackgroundToCamera();
	}

	/// <summary>
	/// The plane is scaled to fill the camera's visible area. The divisor 10 treats the plane as 10
	/// units wide at scale 1.
	/// </summary>
	private void FitBackgroundToCamera() {
		Vector3 scale = backgroundPlane.transform.localScale;

		float cameraRatio = mainCamera.aspect;
		float height = 2f * mainCamera.orthographicSize;
		float width = height * cameraRatio;
		int initialPlaneScale = 10;

		backgroundPlane.transform.localScale = new Vector3(width / initialPlaneScale, scale.y, height / initialPlaneScale);
	}

	/// <summary>
	/// Writes one colour into every vertex of the given mesh, replacing any earlier colours.
	/// </summary>
	private void ColorMesh(Mesh mesh, Color32 color) {
		Vector3[] vertices = mesh.vertices;
		Color32[] colors = new Color32[vertices.Length];
		for (int i = 0; i < colors.Length; i++) {
			colors[i] = color;
		}

		mesh.colors32 = colors;
	}

	/// <summary>
	/// Walks a gradient through gameColors[0..7] and back to 0 every 80 calls. Each block of ten
	/// blends one pair in 0.1 steps. Example: colorIndex 23 gives 30% from gameColors[2] toward
	/// [3]. The index then advances.
	/// </summary>
	private Color32 GetTileColor() {
		int index = colorIndex % 80;
		float step = (colorIndex % 10) * 0.1f;

		colorIndex++;
		if (index < 10) {
			return Color32.Lerp(gameColors[0], gameColors[1], step);
		} else if (index < 20) {
			return Color32.Lerp(gameColors[1], gameColors[2], step);
		} else if (index < 30) {
			return Color32.Lerp(gameColors[2], gameColors[3], step);
		} else if (index < 40) {
			return Color32.Lerp(gameColors[3], gameColors[4], step);
		} else if (index < 50) {
			return Color32.Lerp(gameColors[4], gameColors[5], step);
		} else if (index < 60) {
			return Color32.Lerp(gameColors[5], gameColors[6], step);
		} else if (index < 70) {
			return Color32.Lerp(gameColors[6], gameColors[7], step);
		} else if (index < 80) {
			return Color32.Lerp(gameColors[7], gameColors[0], step);
		} else {
			return Color32.Lerp(gameColors[7], gameColors[8], step);
		}
	}

	/// <summary>
	/// A miss has already reset comboCount to 0, so speed falls back at once. From 10 combos on,
	/// comboSpeed grows by 0.1 on each placement.
	/// </summary>
	private void CalcSpeed() {
		if (comboCount == 0) {
			comboSpeed = 0;
		} else if (comboCount < 2) {
			comboSpeed = 0.05f;
		} else if (comboCount < 4) {
			comboSpeed = 0.1f;
		} else if (comboCount < 6) {
			comboSpeed = 0.2f;
		} else if (comboCount < 8) {
			comboSpeed = 0.4f;
		} else if (comboCount < 10) {
			comboSpeed = 0.6f;
		} else {
			comboSpeed += 0.1f;
		}

		// Integer division makes this step every ten tiles. Example: highCount 37 gives 3 / 10f =
		// 0.3, so tileSpeed = 2.3 + comboSpeed.
		highSpeed = highCount / 10 / 10f;
		tileSpeed = INIT_TILE_SPEED + highSpeed + comboSpeed;
	}

	private void EmitParticles() {
		foreach (ParticleSystem particle in particles) {
			// Scales with the remaining top area. A full tile (ratio 1) gives 3 + (int)(30 *
			// 0.841) = 28 sparks; half the area gives 3 + 14 = 17. Each of the four systems emits
			// this count.
			int sparks = 3 + (int)(MAX_PARTICLES * Mathf.Sin(stackBounds.x * stackBounds.z / (BOUND_SIZE * BOUND_SIZE)));
			particle.Emit(sparks);
		}
	}

	private void SetupBackgroundParticles() {
		Vector3 position = currTransform.localPosition;
		Vector3 oldParticlePosition = backgroundParticles.transform.localPosition;

		backgroundParticles.transform.localPosition = new Vector3(oldParticlePosition.x, position.y, oldParticlePosition.z);
	}

	/// <summary>
	/// Puts particles[0..3] just outside the tile's four edges at its bottom face and stretches
	/// each emitter box to that edge's length, so the array needs at least four systems.
	/// ShapeModule writes through to its system, so setting shape.box takes effect.
	/// </summary>
	private void SetupParticles() {
		Vector3 tilePosition = currTransform.localPosition;
		Vector3 tileScale = currTransform.localScale;
		float hStackBounds = stackBounds.y / 2;

		ParticleSystem.ShapeModule shape = particles[0].shape;
		particles[0].transform.localPosition = new Vector3(
			tilePosition.x,
			tilePosition.y - hStackBounds,
			tilePosition.z + tileScale.z / 2 + shape.box.z / 2
		);
		shape.box = new Vector3(tileScale.x, shape.box.y, shape.box.z);

		shape = particles[1].shape;
		particles[1].transform.localPosition = new Vector3(
			tilePosition.x,
			tilePosition.y - hStackBounds,
			tilePosition.z + (-tileScale.z / 2) - shape.box.z / 2
		);
		shape.box = new Vector3(tileScale.x, shape.box.y, shape.box.z);

		shape = particles[2].shape;
		particles[2].transform.localPosition = new Vector3(
			tilePosition.x + tileScale.x / 2 + shape.box.z / 2,
			tilePosition.y - hStackBounds,
			tilePosition.z
		);
		shape.box = new Vector3(tileScale.z, shape.box.y, shape.box.z);

		shape = particles[3].shape;
		particles[3].transform.localPosition = new Vector3(
			tilePosition.x + (-tileScale.x / 2) - shape.box.z / 2,
			tilePosition.y - hStackBounds,
			tilePosition.z
		);
		shape.box = new Vector3(tileScale.z, shape.box.y, shape.box.z);
	}

	private void PlayComboSound() {
		// Cycles through the first 15 clips as the combo grows; audios needs at least 15 entries.
		audioSource.PlayOneShot(audios[comboCount % 15]);
	}

	private void ShowHighscore() {
		int prevHighscore = PlayerPrefs.GetInt(PREF_HIGHSCORE, 0);

		// The stored best is overwritten only when it is beaten; a tie shows the existing best.
		if (highCount > prevHighscore) {
			PlayerPrefs.SetInt(PREF_HIGHSCORE, highCount);
			highScore.text = "New highscore";
		} else {
			highScore.text = "Best " + PlayerPrefs.GetInt(PREF_HIGHSCORE);
		}
		highScore.enabled = true;
	}
}
