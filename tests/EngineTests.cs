/*
 * Checks that InertialSensorManager.Instance outlives a scene load on its named singleton object,
 * while an ordinary scene object is destroyed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
    public EngineTests()
    {
        Player.Reset();
    }

    [Fact]
    public void SingletonIsKeptAcrossASceneLoad()
    {
        InertialSensorManager first = InertialSensorManager.Instance;
        var sceneObject = new GameObject("scene object");
        SceneManager.LoadScene(2);
        Assert.True(sceneObject == null);
        Assert.Same(first, InertialSensorManager.Instance);
        Assert.NotNull(GameObject.Find("(singleton) InertialSensorManager"));
    }
}
