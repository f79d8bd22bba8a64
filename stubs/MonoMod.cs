// Stand-in for MonoMod (MonoMod.RuntimeDetour, MonoMod.Cil): the hook layer that joins the plug-in to the game.
// Each hookable game method calls its HookPoint's Chain; On-hooks wrap that chain, and IL-hooks
// rewrite a Mono.Cecil copy of the method's body, compiled again with System.Reflection.Emit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using Mono.Collections.Generic;
using MonoMod.Cil;
using Emit = System.Reflection.Emit;

namespace MonoMod.RuntimeDetour
{
    /// <summary>
    /// One hookable method. Its body is the method of the declaring type named after the orig delegate T.
    /// The hook added last runs first, and its orig reaches the one added before, down to the body.
    /// </summary>
    public sealed class HookPoint<T> where T : Delegate
    {
        readonly MethodInfo body;
        readonly List<Delegate> hooks = new List<Delegate>();
        List<ILContext.Manipulator> manipulators = new List<ILContext.Manipulator>();
        T end;

        public T Chain { get; private set; }

        public HookPoint(Type type)
        {
            body = type.GetMethod(typeof(T).Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
            Compile(manipulators);
        }

        public void Add(Delegate hook) { hooks.Add(hook); Build(); }
        public void Remove(Delegate hook) { hooks.Remove(hook); Build(); }
        public void Modify(ILContext.Manipulator manipulator) => Compile(manipulators.Append(manipulator).ToList());
        public void Unmodify(ILContext.Manipulator manipulator) => Compile(manipulators.Where(m => m != manipulator).ToList());

        // The manipulators run in order on a fresh copy of the body; one that throws leaves the method as it was.
        void Compile(List<ILContext.Manipulator> list)
        {
            end = list.Count == 0 ? (T)Delegate.CreateDelegate(typeof(T), body) : ILContext.Compile<T>(body, list);
            manipulators = list;
            Build();
        }

        void Build()
        {
            var parameters = typeof(T).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Chain = end;
            foreach (var hook in hooks)
                Chain = Expression.Lambda<T>(Expression.Invoke(Expression.Constant(hook), parameters.Prepend<Expression>(Expression.Constant(Chain))), parameters).Compile();
        }
    }
}

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public MethodDefinition Method { get; }
        public Collection<Instruction> Instrs => Method.Body.Instructions;

        public ILContext(MethodDefinition method) => Method = method;

        static readonly Dictionary<short, Emit.OpCode> opCodes = typeof(Emit.OpCodes).GetFields().Select(f => (Emit.OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        /// <summary>
        /// Reads the body's IL from the method's own assembly, expands its short forms, runs the manipulators on it,
        /// and compiles the result into a DynamicMethod owned by the declaring type. Operands resolve by metadata token.
        /// </summary>
        internal static T Compile<T>(MethodInfo method, IEnumerable<Manipulator> manipulators) where T : Delegate
        {
            using var module = ModuleDefinition.ReadModule(method.Module.FullyQualifiedName);
            var definition = (MethodDefinition)module.LookupToken(method.MetadataToken);
            definition.Body.SimplifyMacros();
            foreach (var manipulator in manipulators)
                manipulator(new ILContext(definition));

            var types = method.GetParameters().Select(p => p.ParameterType);
            if (!method.IsStatic) types = types.Prepend(method.DeclaringType);
            var dynamic = new Emit.DynamicMethod(method.Name, method.ReturnType, types.ToArray(), method.DeclaringType, true);
            var il = dynamic.GetILGenerator();
            foreach (var local in method.GetMethodBody().LocalVariables)
                il.DeclareLocal(local.LocalType);
            var labels = definition.Body.Instructions.ToDictionary(i => i, i => il.DefineLabel());
            var metadata = method.Module;
            foreach (var instruction in definition.Body.Instructions)
            {
                il.MarkLabel(labels[instruction]);
                var op = opCodes[instruction.OpCode.Value];
                switch (instruction.Operand)
                {
                    case null: il.Emit(op); break;
                    case Instruction target: il.Emit(op, labels[target]); break;
                    case Instruction[] targets: il.Emit(op, targets.Select(t => labels[t]).ToArray()); break;
                    case ParameterDefinition parameter: il.Emit(op, (short)parameter.Sequence); break;
                    case VariableDefinition variable: il.Emit(op, (short)variable.Index); break;
                    case int value: il.Emit(op, value); break;
                    case long value: il.Emit(op, value); break;
                    case float value: il.Emit(op, value); break;
                    case double value: il.Emit(op, value); break;
                    case string value: il.Emit(op, value); break;
                    case MethodInfo invoker: il.Emit(op, invoker); break;
                    case MethodReference reference:
                        var callee = metadata.ResolveMethod(reference.MetadataToken.ToInt32());
                        if (callee is ConstructorInfo constructor) il.Emit(op, constructor);
                        else il.Emit(op, (MethodInfo)callee);
                        break;
                    case FieldReference field: il.Emit(op, metadata.ResolveField(field.MetadataToken.ToInt32())); break;
                    case TypeReference type: il.Emit(op, metadata.ResolveType(type.MetadataToken.ToInt32())); break;
                }
            }
            return (T)dynamic.CreateDelegate(typeof(T));
        }
    }

    public class ILLabel
    {
        public Instruction Target;
    }

    public class ILCursor
    {
        readonly ILContext context;

        public ILCursor(ILContext context) => this.context = context;

        public int Index { get; set; }
        public Instruction Next => Index < context.Instrs.Count ? context.Instrs[Index] : null;

        /// <summary>Moves to the first run of instructions, at Index or after, that the predicates match one by one.</summary>
        public ILCursor GotoNext(params Func<Instruction, bool>[] predicates)
        {
            var instrs = context.Instrs;
            for (int i = Index; i + predicates.Length <= instrs.Count; i++)
                if (predicates.Select((match, k) => match(instrs[i + k])).All(matched => matched))
                {
                    Index = i;
                    return this;
                }
            throw new KeyNotFoundException("No match for the pattern in " + context.Method.FullName);
        }

        public ILCursor Emit(OpCode opcode) => Insert(Instruction.Create(opcode));

        /// <summary>Emits a call of the delegate, which takes its argument from the stack, through DelegateInvoker.</summary>
        public void EmitDelegate<T>(T callback) where T : Delegate
        {
            var invoke = typeof(T).GetMethod("Invoke");
            var types = invoke.GetParameters().Select(p => p.ParameterType);
            var invoker = invoke.ReturnType == typeof(void)
                ? typeof(DelegateInvoker).GetMethod(nameof(DelegateInvoker.Act)).MakeGenericMethod(types.ToArray())
                : typeof(DelegateInvoker).GetMethod(nameof(DelegateInvoker.Fun)).MakeGenericMethod(types.Append(invoke.ReturnType).ToArray());
            Insert(Instruction.Create(OpCodes.Ldc_I4, DelegateInvoker.Add(callback)));
            var call = Instruction.Create(OpCodes.Nop);
            call.OpCode = OpCodes.Call;
            call.Operand = invoker;
            Insert(call);
        }

        ILCursor Insert(Instruction instruction)
        {
            context.Instrs.Insert(Index++, instruction);
            return this;
        }
    }

    /// <summary>Calls the delegates that EmitDelegate put into compiled bodies, by their number.</summary>
    public static class DelegateInvoker
    {
        static readonly List<Delegate> delegates = new List<Delegate>();

        internal static int Add(Delegate callback)
        {
            delegates.Add(callback);
            return delegates.Count - 1;
        }

        public static void Act<A>(A argument, int id) => ((Action<A>)delegates[id])(argument);
        public static R Fun<A, R>(A argument, int id) => ((Func<A, R>)delegates[id])(argument);
    }

    /// <summary>Matches on the long forms that ILContext.Compile expands the body's short forms to.</summary>
    public static class ILPatternMatchingExt
    {
        public static bool MatchLdarg(this Instruction i, int index) => i.OpCode == OpCodes.Ldarg && (i.Operand as ParameterDefinition)?.Sequence == index;
        public static bool MatchLdcI4(this Instruction i, int value) => i.OpCode == OpCodes.Ldc_I4 && (int)i.Operand == value;
        public static bool MatchLdcR4(this Instruction i, float value) => i.OpCode == OpCodes.Ldc_R4 && (float)i.Operand == value;
        public static bool MatchConvR4(this Instruction i) => i.OpCode == OpCodes.Conv_R4;
        public static bool MatchDup(this Instruction i) => i.OpCode == OpCodes.Dup;
        public static bool MatchDiv(this Instruction i) => i.OpCode == OpCodes.Div;
        public static bool MatchRet(this Instruction i) => i.OpCode == OpCodes.Ret;
        public static bool MatchLdfld<T>(this Instruction i, string name) => i.OpCode == OpCodes.Ldfld && Is<T>(i.Operand as MemberReference, name);
        public static bool MatchCallvirt<T>(this Instruction i, string name) => i.OpCode == OpCodes.Callvirt && Is<T>(i.Operand as MemberReference, name);

        public static bool MatchBrfalse(this Instruction i, out ILLabel label)
        {
            label = i.OpCode == OpCodes.Brfalse ? new ILLabel { Target = (Instruction)i.Operand } : null;
            return label != null;
        }

        static bool Is<T>(MemberReference member, string name) => member?.Name == name && member.DeclaringType.FullName == typeof(T).FullName;
    }
}
