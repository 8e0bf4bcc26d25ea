/*
 * Draws the editor with ImGui, so every call here must run between NewFrame and Render of a live
 * context. TreeView walks a composite node's children each frame and gives each open node its
 * OnGUI first. A node can replace itself there, and the new node is written into its parent's
 * list; otherwise the reflection inspector edits the node's simple members and then the walk goes
 * into its children. The two attributes control what the inspector shows and under which label.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Reflection;
using Common.GUI.Tree;
using ImGuiNET;

namespace Common.GUI
{
    // 不在编辑器中显示
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NotDisplayAttribute : Attribute
    {
    }

    // 编辑器中显示的名字
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class LabelNameAttribute : Attribute
    {
        /// <summary>
        /// When this is null, the inspector falls back to the member's own name.
        /// </summary>
        public string DisplayName { get; set; }
    }

    public static class ImGuiHelper
    {
        /// <summary>
        /// The label stands left of the box. A null value is edited as empty.
        /// </summary>
        public static bool LeftInputText(string label, ref string value, uint maxLength = 100,
                                         ImGuiInputTextFlags flags = ImGuiInputTextFlags.None)
        {
            ImGui.Text(label);
            ImGui.SameLine();
            // The caller's variable becomes empty even when nothing is typed, because value is
            // passed by ref.
            value ??= string.Empty;

            // The "##" prefix hides the label inside the box but keeps it as the ImGui ID, so two
            // boxes with the same label share one ID.
            return ImGui.InputText("##" + label, ref value, maxLength, flags);
        }

        /// <summary>
        /// The inspector: edits the public fields and settable properties of type string, bool,
        /// int, uint, float and enum, skipping [NotDisplay], labelled by [LabelName] or the name.
        /// </summary>
        public static void DrawInspector(object target)
        {
            // GetMembers also returns methods and events; the next checks keep only fields and
            // plain properties.
            foreach (var member in target.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                var field = member as FieldInfo;
                var property = member as PropertyInfo;
                // A property must be readable, writable and unindexed, since the inspector both
                // reads and writes it.
                if (field == null && (property == null || !property.CanWrite || !property.CanRead
                                      || property.GetIndexParameters().Length > 0))
                    continue;
                if (member.GetCustomAttribute<NotDisplayAttribute>() != null)
                    continue;

                Type type = field?.FieldType ?? property.PropertyType;
                object value = field != null ? field.GetValue(target) : property.GetValue(target);
                // Builds "Shown##Name": the visible text comes from the attribute, and the ID from
                // the member name, so two members with the same label stay apart.
                string label = (member.GetCustomAttribute<LabelNameAttribute>()?.DisplayName ?? member.Name)
                               + "##" + member.Name;
                object edited = DrawValue(label, type, value);
                // Null means no change this frame, so setters run only on an actual edit.
                if (edited == null)
                    continue;
                if (field != null)
                    field.SetValue(target, edited);
                else
                    property.SetValue(target, edited);
            }
        }

        // The edited value, or null when the member was not changed this frame.
        private static object DrawValue(string label, Type type, object value)
        {
            // Matches exact types in turn. Any other type, such as double, long, lists or nested
            // objects, reaches the final null and is drawn nothing.
            if (type == typeof(string))
            {
                string text = (string)value ?? string.Empty;
                return ImGui.InputText(label, ref text, 256) ? text : null;
            }

            if (type == typeof(bool))
            {
                bool flag = (bool)value;
                return ImGui.Checkbox(label, ref flag) ? flag : null;
            }

            if (type == typeof(int))
            {
                int number = (int)value;
                return ImGui.InputInt(label, ref number) ? number : null;
            }

            if (type == typeof(uint))
            {
                // Edited through an int. Values above int.MaxValue wrap, so 4294967295 shows as
                // -1, and a negative entry is written back as 0.
                int number = (int)(uint)value;
                return ImGui.InputInt(label, ref number) ? (uint)Math.Max(0, number) : null;
            }

            if (type == typeof(float))
            {
                float number = (float)value;
                return ImGui.InputFloat(label, ref number) ? number : null;
            }

            if (type.IsEnum)
            {
                string[] names = Enum.GetNames(type);
                // Gives -1 when the value's text is not one defined name, such as combined flags
                // or an undefined number, and then the combo shows no selection.
                int index = Array.IndexOf(names, value.ToString());
                // Parses the chosen name back into a boxed value of the enum type, so SetValue
                // gets the right type.
                return ImGui.Combo(label, ref index, names, names.Length) ? Enum.Parse(type, names[index]) : null;
            }

            return null;
        }
    }
}

namespace Common.GUI.Tree
{
    public enum NodeType
    {
        Root,
        Comp,
        Action,
    }

    public interface ITreeBaseNode
    {
        string DisplayName { get; }

        string Name { get; set; }

        string GUID { get; }

        Vector4 Color { get; }

        bool Enable { get; }

        /// <summary>
        /// A true return tells the tree view that self was replaced.
        /// </summary>
        bool OnGUI(ref ITreeBaseNode self, ITreeCompNode compNode);
    }

    public interface ITreeCompNode : ITreeBaseNode
    {
        List<ITreeBaseNode> Childs { get; }
    }

    public static class TreeView
    {
        /// <summary>
        /// Draws the children of a composite node inside the host's window, once a frame. The
        /// root's own OnGUI is not called.
        /// </summary>
        public static void Draw(ITreeCompNode parent)
        {
            // Uses an index rather than foreach so a replaced node can be stored back at position
            // i.
            for (int i = 0; i < parent.Childs.Count; i++)
            {
                ITreeBaseNode node = parent.Childs[i];
                // Scoping IDs by GUID keeps equal labels in different nodes from clashing. The
                // matching PopID runs whether the entry is open or not.
                ImGui.PushID(node.GUID);
                ImGui.PushStyleColor(ImGuiCol.Text, node.Color);
                bool open = ImGui.TreeNodeEx($"{node.DisplayName} {node.Name}", ImGuiTreeNodeFlags.DefaultOpen);
                ImGui.PopStyleColor();
                if (open)
                {
                    // node is passed by ref. On true it already holds the replacement, so the old
                    // node's inspector and children are skipped this frame.
                    if (node.OnGUI(ref node, parent))
                    {
                        parent.Childs[i] = node;
                    }
                    else
                    {
                        ImGuiHelper.DrawInspector(node);
                        if (node is ITreeCompNode compNode)
                            Draw(compNode);
                    }

                    // ImGui requires TreePop only when TreeNodeEx returned true.
                    ImGui.TreePop();
                }

                ImGui.PopID();
            }
        }
    }
}
