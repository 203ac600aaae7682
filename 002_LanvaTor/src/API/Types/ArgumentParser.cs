using LanvaTor.Collections;
using LanvaTor.Entities;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace LanvaTor.API.Types
{
    /// <summary>
    /// Turns a command's words into the handler's arguments: the first parameter gets the player
    /// who typed it, each further one a word converted to its type (a player by ID or name, an
    /// enum by name, numbers with '.'). A missing word takes the parameter's default; with
    /// lastArgSpaces a final string parameter takes all remaining words.
    /// </summary>
    public class ArgumentParser
    {
        private readonly ParameterInfo[] parameters;
        private readonly bool lastArgSpaces;

        public ArgumentParser(ParameterInfo[] parameters, bool lastArgSpaces)
        {
            this.parameters = parameters ?? new ParameterInfo[0];
            this.lastArgSpaces = lastArgSpaces;
        }

        /// <summary>
        /// Null, after telling the player the usage, when the words do not fit.
        /// </summary>
        public object[] GetParsedArguments(ShPlayer player, string[] args, string command)
        {
            var parsed = new object[parameters.Length];
            if (parameters.Length == 0)
            {
                return parsed;
            }

            parsed[0] = player;
            var last = parameters.Length - 1;
            var joinLast = lastArgSpaces && last > 0 && parameters[last].ParameterType == typeof(string);
            if (args.Length > last && !joinLast)
            {
                return Fail(player, command, "Too many arguments");
            }

            for (var i = 1; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                if (i - 1 >= args.Length)
                {
                    if (!parameter.HasDefaultValue)
                    {
                        return Fail(player, command, "Missing " + parameter.Name);
                    }
                    parsed[i] = parameter.DefaultValue;
                    continue;
                }

                var word = i == last && joinLast ? string.Join(" ", args.Skip(i - 1)) : args[i - 1];
                if (!TryConvert(word, parameter.ParameterType, out parsed[i]))
                {
                    return Fail(player, command, $"'{word}' is not a {parameter.ParameterType.Name}");
                }
            }

            return parsed;
        }

        private static bool TryConvert(string word, Type type, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = word;
                return true;
            }

            if (typeof(ShPlayer).IsAssignableFrom(type))
            {
                if (EntityCollections.TryGetPlayerByNameOrId(word, out var target) && type.IsInstanceOfType(target))
                {
                    value = target;
                    return true;
                }
                return false;
            }

            if (type.IsEnum)
            {
                return Enum.TryParse(type, word, true, out value) && Enum.IsDefined(type, value);
            }

            try
            {
                value = Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        private object[] Fail(ShPlayer player, string command, string reason)
        {
            var usage = string.Join(" ", parameters.Skip(1).Select(x => x.HasDefaultValue ? $"[{x.Name}]" : $"<{x.Name}>"));
            player.SendChatMessage($"{reason}. Usage: {API.commandPrefix}{command} {usage}", true);
            return null;
        }
    }
}
