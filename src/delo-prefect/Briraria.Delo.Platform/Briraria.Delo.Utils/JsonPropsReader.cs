/*
 * Reads a JSON object or array from a TextReader into PropsCollection and object[] trees. A static
 * serializer with JsonInt32Converter parses the top level. DeepDeser then walks each pair and
 * replaces every JObject value with a nested PropsCollection and every JArray value with an
 * object[] built by desArray, which converts its JObject elements the same way, recursively.
 */
using System.Dynamic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Briraria.Delo.Utils.Json;

namespace Briraria.Delo.Utils
{
    /// <summary>
    /// Чтение коллекции пар ключ-значение из json-представления.
    /// </summary>
    public class JsonPropsReader
    {
        private TextReader TextReader;
        /// <summary>
        /// Shared by all instances, so every reader uses the same converter setup.
        /// </summary>
        private static JsonSerializerSettings _DeserSettings = new JsonSerializerSettings() { Converters = new[] { new JsonInt32Converter() } };
        private static JsonSerializer _Ser = JsonSerializer.Create(_DeserSettings);

        /// <summary>
        /// Создает объект, который будет вычитывать из потока
        /// </summary>
        /// <param name="streamReader">Поток</param>
        public JsonPropsReader(TextReader streamReader)
        {
            TextReader = streamReader;
        }

        private object[] desArray(JsonReader jRdr)
        {
            // A JSON null gives null instead of an empty array.
            var ret = _Ser.Deserialize<object[]>(jRdr);
            if (ret == null)
                return null;
            // Only object elements are converted; an array nested directly inside an array keeps
            // the form the serializer produced.
            for (int i = 0; i != ret.Length; i++)
            {
                var job = ret[i] as JObject;
                if (job != null)
                    ret[i] = deser(job);
            }
            return ret;
        }

        private PropsCollection deser(JObject jo)
        {
            // Reads the JObject through its own token reader, with no round trip through text.
            var ret = _Ser.Deserialize<PropsCollection>(jo.CreateReader());
            return DeepDeser(ret);
        }

        private PropsCollection DeepDeser(PropsCollection it)
        {
            if (it == null)
                return null;
            // Values are replaced at the same index, so keys and order stay as they were read.
            for (int i = 0; i != it.Count; i++)
            {
                var pair = it[i];
                JObject job = pair.Value as JObject;
                if (job != null)
                    it.ReplaceValue(i, deser(job));
                else
                {
                    JArray jarr = pair.Value as JArray;
                    if (jarr != null)
                        it.ReplaceValue(i, desArray(jarr.CreateReader()));
                }
            }
            return it;
        }


        /// <summary>
        /// Вычитать коллекцию
        /// </summary>
        /// <returns>Прочитанная коллекция</returns>
        public PropsCollection Read()
        {
            // Disposing the JsonTextReader also closes the given TextReader by default, so one
            // instance supports a single Read or ReadArray.
            using (JsonTextReader jRdr = new JsonTextReader(TextReader))
            {
                var ret = _Ser.Deserialize<PropsCollection>(jRdr);
                return DeepDeser(ret);
            }
        }

        /// <summary>
        /// Читает массив
        /// </summary>
        public object[] ReadArray()
        {
            using (var jRdr = new JsonTextReader(TextReader))
            {
                return desArray(jRdr);
            }
        }
    }
}
