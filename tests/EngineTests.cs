using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
    private class Probe : MonoBehaviour
    {
        public readonly List<string> calls = new List<string>();
        public int resumedOn = -1;

        private void Awake() => calls.Add("Awake");

        private void Start() => calls.Add("Start");

        private void Update() => calls.Add("Update");

        public async void Handler()
        {
            await Task.Run(() => Thread.Sleep(10));
            resumedOn = Thread.CurrentThread.ManagedThreadId;
        }
    }

    public EngineTests()
    {
        Player.Reset();
    }

    [Fact]
    public void StartRunsBeforeTheFirstUpdateAndAwaitResumesOnTheLoop()
    {
        Probe probe = new GameObject("probe").AddComponent<Probe>();
        Player.Step();
        Assert.Equal(new[] { "Awake", "Start", "Update" }, probe.calls);

        probe.Handler();
        Player.RunUntil(() => probe.resumedOn != -1, 2);
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, probe.resumedOn);
    }

    [Fact]
    public void DestroyedObjectEqualsNullAfterTheFrame()
    {
        var go = new GameObject("doomed");
        Object.Destroy(go);
        Assert.True(go != null);
        Player.Step();
        Assert.True(go == null);
        Assert.False(go);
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
