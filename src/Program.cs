using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace FFX_ver_inc
{
    /// <summary>
    /// Тулза, увеличивающая версию браузерного расширения.
    /// Аргументы:
    /// args[0]: path to package.json file OF THE EXTENSION BEING USED
    /// args[1]: path to version.js file OF THE EXTENSION BEING USED
    /// Значиться так:
    /// 1. Читаем версию из package.json (это строка вида x.y.z)
    /// 2. Увеличиваем з на 1
    /// 3. Пишем новый файл package.json
    /// 4. Пишем версию в js.файл (в виде функции getVersion)
    /// </summary>
    class Program
    {
        private static bool UpdateJsFileVersion( string version, string path )
        {
            StreamWriter sf = null;
            try
            {
                sf = new StreamWriter(path);
                sf.Write("function getVersion() { return \"" + version + "\"; }");
                return true;
            }
            catch(Exception e)
            {
                Console.WriteLine("Problems! See below:");
                Console.WriteLine(e.Message);
                return false;
            }
            finally
            {
                // Runs on success and on failure, so the file is released before the method
                // returns; without it a failed write could leave the file locked.
                if (sf != null) sf.Close();
            }
        }
        /// <summary>
        /// Text after the third dot-separated number is not kept.
        /// </summary>
        private static string IncreaseBuildNumber(string version)
        {
            // версия в формате X.Y.Z, ее и нужно увеличить.
            string[] vtokens = version.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            // Only the third token is raised; anything after it is dropped, and fewer than three
            // tokens or a non-number throws. Example: "1.2.9" gives "1.2.10".
            uint lastCounter = uint.Parse(vtokens[2]);
            lastCounter++;
            return string.Format("{0}.{1}.{2}", vtokens[0], vtokens[1], lastCounter);
        }
        static void Main(string[] args)
        {
            if( args.Length < 1 )
            {
                Console.WriteLine("Path to package.json not given");
                return;
            }
            if( args.Length < 2 )
            {
                Console.WriteLine("Path to version.js not given");
                return;
            }
            StreamReader sr = null;
            StreamWriter sf = null;
            try
            {
                sr = new StreamReader(args[0]);
                JObject jo = JObject.Parse(sr.ReadToEnd());
                jo["version"] = IncreaseBuildNumber(jo["version"].ToString());
                // JSON файл открыт на чтение, закрываем
                sr.Close();
                // Nulling stops the finally block from closing the reader a second time.
                sr = null;
                // и сразу открываем другую копию JSON-файла на запись
                sf = new StreamWriter(args[0]);
                // The manifest is rewritten in Json.NET's own indented layout, not its original
                // formatting.
                sf.Write(jo.ToString());
                // запись сделана. закрыли файл.
                sf.Close();
                // Runs only after the manifest is saved; its false result is ignored, so a failed
                // script write still leaves the raised version in the manifest.
                UpdateJsFileVersion(jo["version"].ToString(), args[1]);
            }
            catch(Exception e)
            {
                Console.WriteLine("Problems! See below:");
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (sr != null) sr.Close();
                if (sf != null) sf.Close();
            }
        }
    }
}
