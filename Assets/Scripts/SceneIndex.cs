/// <summary>
/// Build indexes of the scenes loaded by name: 2 holds the menu and the measurement setup, 3 the
/// exercise recording dashboard.
/// </summary>
public enum SceneIndex
{
    SelectTesting = 2,
    TestExerciseRecording = 3,
}
