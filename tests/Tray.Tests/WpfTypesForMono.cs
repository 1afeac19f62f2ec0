// Test-host stand-in for WPF type identities under Mono; nothing of WPF runs.
// Mono has no PresentationFramework/PresentationCore, so it cannot load the program's views,
// controls and the classes with WPF-typed fields, and Windsor's assembly scans in TrayInstaller
// throw. When the test process asks for one of those assemblies, this answers with an in-memory
// assembly of the same name holding only the listed types, empty: classes without members, enums
// without values, structs without fields. Code that uses a WPF member still fails
// (MissingMethodException/TypeLoadException): Color.FromRgb, Application.Current, GetResourceStream.
// The module initializer installs it for the whole test assembly; tests need do nothing.
// The list holds each WPF type that the program or the stubs name in a base or interface list, a
// field, a property, a constructor parameter, a virtual method or an attribute: Mono loads those
// when the types are scanned, laid out or built. A missing one fails with "expected class 'X' in
// assembly 'PresentationFramework...'": add it under its namespace ("enum"/"struct" before the name
// if it is one). A WPF interface the program implements would need its members defined here too.
// "Type.Name=ValueType" is a class with one property that code reaches with no view (the busy
// marker's Window.Owner), kept in a static field; "static" before it makes the property static
// (Mouse.OverrideCursor).
namespace Tray.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Reflection.Emit;

    internal static class WpfTypesForMono
    {
        // Per assembly, per namespace: type names; "enum" or "struct" marks the next name.
        private static readonly Dictionary<string, string[]> StandIns = new Dictionary<string, string[]>
        {
            ["PresentationFramework"] = new[]
            {
                "System.Windows: Application ExitEventArgs FrameworkElement.DataContext=object Window.Owner=Window struct Thickness",
                "System.Windows.Controls: Border Button CheckBox ComboBox Grid ItemsControl ListBox RichTextBox StackPanel TextBlock TextBox UserControl",
                "System.Windows.Controls.Primitives: ButtonBase ToggleButton",
                "System.Windows.Media.Animation: Storyboard",
            },
            ["PresentationCore"] = new[]
            {
                "System.Windows: RoutedEvent RoutedEventArgs RoutedEventHandler UIElement enum FlowDirection enum Visibility",
                "System.Windows.Input: Cursor KeyEventArgs MouseButtonEventArgs static Mouse.OverrideCursor=Cursor static Cursors.Wait=Cursor",
                "System.Windows.Media: struct Color",
                "System.Windows.Media.Animation: DoubleAnimation",
                "System.Windows.Resources: AssemblyAssociatedContentFileAttribute",
            },
        };

        private static readonly Dictionary<string, Assembly> Built = new Dictionary<string, Assembly>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
            // WinForms controls made on a test thread must not replace xunit's synchronization context.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);
            lock (Built)
            {
                if (Built.TryGetValue(name.Name, out var built))
                    return built;
                if (!StandIns.TryGetValue(name.Name, out var types))
                    return null;
                // Mono takes the answer by name; it does not check the public key token.
                var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(name.Name) { Version = name.Version }, AssemblyBuilderAccess.Run)
                    .DefineDynamicModule(name.Name);
                foreach (var line in types)
                {
                    var words = line.Split(' ');
                    var ns = words[0].TrimEnd(':') + ".";
                    for (var i = 1; i < words.Length; i++)
                    {
                        switch (words[i])
                        {
                            case "enum": module.DefineEnum(ns + words[++i], TypeAttributes.Public, typeof(int)).CreateType(); break;
                            case "struct": module.DefineType(ns + words[++i], TypeAttributes.Public | TypeAttributes.Sealed, typeof(ValueType)).CreateType(); break;
                            case "static": DefineProperty(module, ns, words[++i], true); break;
                            default:
                                if (words[i].Contains("="))
                                    DefineProperty(module, ns, words[i], false);
                                else
                                    DefineClass(module, ns + words[i]);
                                break;
                        }
                    }
                }
                return Built[name.Name] = module.Assembly;
            }
        }

        private static void DefineProperty(ModuleBuilder module, string ns, string member, bool isStatic)
        {
            var names = member.Split('.', '=');
            var type = module.DefineType(ns + names[0], TypeAttributes.Public);
            var valueType = names[2] == "object" ? typeof(object) : names[2] == names[0] ? type : module.GetType(ns + names[2]);
            var attributes = MethodAttributes.Public | MethodAttributes.SpecialName | (isStatic ? MethodAttributes.Static : MethodAttributes.Virtual);
            var field = type.DefineField("_" + names[1], valueType, FieldAttributes.Private | FieldAttributes.Static);
            var get = type.DefineMethod("get_" + names[1], attributes, valueType, Type.EmptyTypes).GetILGenerator();
            get.Emit(OpCodes.Ldsfld, field);
            get.Emit(OpCodes.Ret);
            var set = type.DefineMethod("set_" + names[1], attributes, null, new[] { valueType }).GetILGenerator();
            set.Emit(isStatic ? OpCodes.Ldarg_0 : OpCodes.Ldarg_1);
            set.Emit(OpCodes.Stsfld, field);
            set.Emit(OpCodes.Ret);
            type.CreateType();
        }

        // An attribute gets a constructor taking a string, as the program's assembly attribute
        // AssemblyAssociatedContentFile calls it: Mono needs it to read any attribute of that
        // assembly, which the ResourceManager of Properties.Resources does.
        private static void DefineClass(ModuleBuilder module, string fullName)
        {
            if (!fullName.EndsWith("Attribute"))
            {
                module.DefineType(fullName, TypeAttributes.Public).CreateType();
                return;
            }
            var type = module.DefineType(fullName, TypeAttributes.Public, typeof(Attribute));
            var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(string) }).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(Attribute).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null));
            il.Emit(OpCodes.Ret);
            type.CreateType();
        }
    }
}

namespace System.Runtime.CompilerServices
{
    // The attribute C# looks for by name; net48 does not have it.
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
