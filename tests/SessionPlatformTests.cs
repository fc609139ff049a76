using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SessionPlatformTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test.
    /// </summary>
    public SessionPlatformTests()
    {
        Engine.Reset();
    }

    [Fact]
    public void ClampMarkKeepsTheScoreWithinZeroToTenAndAnEmptyFieldEmpty()
    {
        var ui = new GameObject().AddComponent<UIManagerExercice>();
        // The field must be assigned before ClampMark runs, since the method reads and rewrites
        // its text.
        ui.MarkingInputfield = new GameObject().AddComponent<InputField>();
        // For example, "15" becomes "10", "-2" becomes "0", "7" stays, and an empty field stays
        // empty.
        foreach (var (typed, kept) in new[] { ("15", "10"), ("-2", "0"), ("7", "7"), ("", "") })
        {
            ui.MarkingInputfield.text = typed;
            ui.ClampMark();
            Assert.Equal(kept, ui.MarkingInputfield.text);
        }
    }
}
