/*
 * Drives the editor through a headless ImGui context: a context is built for each test and
 * destroyed after it, and nothing is rendered to a screen. ImGuiFact skips these tests where the
 * native library cannot load. Frames replays one click over four frames around the drawing code,
 * and each test then asserts on the model objects the editor changed.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using CombatRoutine.TriggerModel;
using Common.GUI;
using Common.GUI.Tree;
using ImGuiNET;
using Xunit;

namespace Tests
{
    public sealed class ImGuiFactAttribute : FactAttribute
    {
        public ImGuiFactAttribute()
        {
            // TryLoad searches next to ImGui.NET's assembly; when it fails, the test is reported
            // as skipped rather than failed.
            if (!NativeLibrary.TryLoad("cimgui", typeof(ImGui).Assembly, null, out _))
                Skip = $"ImGui.NET 1.89.1 ships its native cimgui for x64 only; it cannot load on {RuntimeInformation.ProcessArchitecture}";
        }
    }

    // A headless ImGui context: the font atlas is built, nothing is rendered.
    public class EditorTests : TimelineTest, IDisposable
    {
        public EditorTests()
        {
            ImGui.CreateContext();
            ImGui.GetIO().DisplaySize = new Vector2(800, 600);
            // ImGui needs a built font atlas before NewFrame. Only the build matters, so the
            // pixels are discarded.
            ImGui.GetIO().Fonts.GetTexDataAsRGBA32(out IntPtr _, out int _, out int _);
        }

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterward, so every test gets
        /// a fresh context.
        /// </summary>
        public void Dispose()
        {
            ImGui.DestroyContext();
        }

        // Four frames in a window: the mouse moves to offset from the first item, presses, releases.
        private static void Frames(Func<Vector2> offset, Action draw)
        {
            var io = ImGui.GetIO();
            // Queued input takes effect at the next NewFrame, so the move from frame 0 lands in
            // frame 1, the press in frame 2 and the release in frame 3, which completes the click.
            for (int frame = 0; frame < 4; frame++)
            {
                // NewFrame requires a positive DeltaTime.
                io.DeltaTime = 1f / 60;
                ImGui.NewFrame();
                ImGui.SetNextWindowPos(Vector2.Zero);
                ImGui.SetNextWindowSize(io.DisplaySize);
                ImGui.Begin("编辑器", ImGuiWindowFlags.NoDecoration);
                // offset is evaluated inside the frame because it reads font and style sizes from
                // the live context.
                Vector2 target = ImGui.GetCursorScreenPos() + offset();
                if (frame == 0) io.AddMousePosEvent(target.X, target.Y);
                // Frame 1 queues the button down and frame 2 queues it up.
                if (frame == 1 || frame == 2) io.AddMouseButtonEvent(0, frame == 1);
                draw();
                ImGui.End();
                ImGui.Render();
            }
        }

        [ImGuiFact]
        public void ConvertButtonTurnsASequenceIntoAParallelInTheParentsList()
        {
            var child = Act();
            var root = new TriggerRoot { Childs = { Seq(child) } };
            // The first button stands on the line under the tree entry, indented.
            Frames(() => new Vector2(ImGui.GetStyle().IndentSpacing + 2,
                                     ImGui.GetFontSize() + ImGui.GetStyle().ItemSpacing.Y + ImGui.GetFrameHeight() / 2),
                   () => TreeView.Draw(root));
            // The button must replace the sequence in the root's list with a parallel that keeps
            // the same child instance.
            var parallel = Assert.IsType<TriggerParallel>(root.Childs.Single());
            Assert.Same(child, parallel.Childs.Single());
        }

        [ImGuiFact]
        public void InspectorCheckboxFlipsTheBool()
        {
            var sequence = Seq();
            // Relies on the inspector drawing IgnoreNodeResult's checkbox first, so the click
            // turns it from false to true.
            Frames(() => new Vector2(ImGui.GetFrameHeight() / 2), () => ImGuiHelper.DrawInspector(sequence));
            Assert.True(sequence.IgnoreNodeResult);
        }

        [ImGuiFact]
        public void DrawsTheEditorsOfEveryShippedNode()
        {
            LoadShippedTimelines();
            foreach (var line in TriggerLineHelper.TriggerLines)
            {
                // A negative offset puts the mouse outside the window, so nothing is clicked and
                // each timeline is only drawn.
                Frames(() => new Vector2(-100), () => TreeView.Draw(line.TriggerRoot));
            }

            // The first child is still a sequence, so drawing alone changed nothing.
            Assert.IsType<TriggerSequence>(TriggerLineHelper.GetTriggerline("演示").TriggerRoot.Childs[0]);
        }
    }
}
