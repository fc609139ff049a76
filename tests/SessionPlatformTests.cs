using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SessionPlatformTests : System.IDisposable
{
    readonly string previous = Directory.GetCurrentDirectory();
    readonly string dir = Path.Combine(Path.GetTempPath(), "menu-" + System.Guid.NewGuid().ToString("N"));

    // The files sit one folder above Application.dataPath, which is <current directory>/Data.
    public SessionPlatformTests()
    {
        Engine.Reset();
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previous);
        Directory.Delete(dir, true);
    }

    // An activator whose children are one handler per environment, each with the given parameters.
    static CommunicationManagerActivator Activator(params ParameterBinding[] bindings)
    {
        var go = new GameObject("CommunicationManagers");
        foreach (Variables.Environment environment in System.Enum.GetValues(typeof(Variables.Environment)))
        {
            var handler = new GameObject(environment.ToString()).AddComponent<CommunicationManagerHandler>();
            handler.transform.SetParent(go.transform);
            handler.CommunicationModules.Add(new CommunicationModule { BoundParameters = bindings.ToList() });
        }
        return go.AddComponent<CommunicationManagerActivator>();
    }

    [Fact]
    public void MenuInputFileChoosesTheEnvironmentAtTheNextStart()
    {
        new GameObject().AddComponent<Variables>().CurrentEnvironment = Variables.Environment.Barany;
        var ghost = new GameObject().AddComponent<Dropdown>();
        ghost.AddOptions(System.Enum.GetNames(typeof(Variables.Environment)).ToList());
        ghost.value = 1;
        var activator = Activator(new ParameterBinding { Id = "Environment", UIComponentType = ParameterUIComponentType.DROPDOWN, UIComponent = ghost, IsDirector = true });
        new GameObject().AddComponent<UIManagerMenu>().SelectAndRefreshInputFile();
        Assert.Equal("Barany", activator.ActivatedCommunicationManager.name);
        Assert.True(File.Exists("Input.json"));

        // Next start, from the session platform: gp.lock and the Input.json written above.
        Engine.Reset();
        File.WriteAllText("gp.lock", "");
        var variables = new GameObject().AddComponent<Variables>();
        activator = Activator();
        Assert.Equal(Variables.Environment.Barany, variables.CurrentEnvironment);
        Assert.Equal("Barany", activator.ActivatedCommunicationManager.name);
        Assert.False(activator.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void ClosingWithLockAsksTheComfortNoteThenQuitsAndWritesTheOutput()
    {
        File.WriteAllText("gp.lock", "");
        SceneManager.RegisterScene("Exercice", () => { });
        SceneManager.LoadScene("Exercice");
        Engine.Step();
        new GameObject().AddComponent<Variables>();
        new GameObject().AddComponent<Asservissement>();
        var speed = new GameObject().AddComponent<Slider>();
        speed.maxValue = 100;
        speed.value = 30;
        Activator(new ParameterBinding { Id = "Speed", UIComponentType = ParameterUIComponentType.SLIDER, UIComponent = speed })
            .ActivateCommunicationManagerHandler();
        var ui = new GameObject().AddComponent<UIManagerExercice>();
        ui.MarkingPopup = new GameObject();
        ui.MarkingInputfield = new GameObject().AddComponent<InputField>();
        ui.DisplayEndPopUp(false);
        var game = new GameObject().AddComponent<Game>();

        game.CloseApplication();
        Assert.True(ui.MarkingPopup.activeSelf);
        Assert.False(Engine.HasQuit);
        ui.MarkingInputfield.text = "7";
        game.CloseApplication();
        Assert.True(Engine.HasQuit);

        var output = CommunicationManager.ImportClass("Output.json", typeof(CommunicationSettings), false) as CommunicationSettings;
        var parameters = output.Settings.SessionParametersManager.ParameterManager.Parameters.Values.ToList();
        Assert.Equal(2, parameters.Count);
        Assert.Equal(30.0, parameters.Single(p => p.Id == "Speed").Content);
        var note = parameters.Single(p => p.ParameterType == AParameter.Type.RESULTPARAMETER);
        Assert.Equal("7", note.Content);
        Assert.Equal("Comfort note", note.Name["English"]);
    }

    [Fact]
    public void ClampMarkKeepsTheScoreWithinZeroToTenAndAnEmptyFieldEmpty()
    {
        var ui = new GameObject().AddComponent<UIManagerExercice>();
        ui.MarkingInputfield = new GameObject().AddComponent<InputField>();
        foreach (var (typed, kept) in new[] { ("15", "10"), ("-2", "0"), ("7", "7"), ("", "") })
        {
            ui.MarkingInputfield.text = typed;
            ui.ClampMark();
            Assert.Equal(kept, ui.MarkingInputfield.text);
        }
    }
}
