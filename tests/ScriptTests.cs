/*
 * Checks two scene scripts: RotateCarro spinning the car about the down axis, and AlignRampToFloor
 * settling a ramp's four markers onto the terrain. The assembly attribute turns off parallel runs,
 * since the tests build into one shared scene.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptTests {
	[Fact]
	public void RotateCarroTurnsTenDegreesAboutTheDownAxisInOneSecond() {
		new RoadScene();
		Transform carro = new GameObject("Carro").AddComponent<RotateCarro>().transform;
		Host.Seconds(1);
		// Ten degrees about the down axis in one second leaves the yaw at 350, with up unchanged.
		Assert.Equal(350, carro.rotation.eulerAngles.y, 1);
		Assert.Equal(Vector3.up, carro.up);
	}

	[Fact]
	public void AlignRampToFloorLeavesEveryMarkerJustUnderTheTerrain() {
		new RoadScene();
		Transform rampa = Object.Instantiate(Resources.Load("Obstaculos/Rampa", typeof(Transform)), new Vector3(30, 20, 40), Quaternion.Euler(0, 30, 0)) as Transform;
		rampa.BroadcastMessage("AlignRampToFloor", SendMessageOptions.DontRequireReceiver);
		float highest = float.NegativeInfinity;
		foreach (string marker in new[] { "Front", "Rear", "Left", "Right" }) {
			Vector3 p = rampa.Find(marker).position;
			// Each marker follows the ramp's rotation with no scaling.
			Assert.Equal(rampa.rotation * rampa.Find(marker).localPosition, p - rampa.position);
			RaycastHit suelo;
			Assert.True(Physics.Raycast(new Vector3(p.x, 100, p.z), Vector3.down, out suelo, 200, 1 << 11));
			float under = suelo.point.y - p.y;
			Assert.True(under > 0, marker + " is above the terrain");
			highest = Mathf.Max(highest, -under);
		}
		// The highest marker sits within 0.1 below the terrain.
		Assert.True(highest > -0.1f);
	}
}
