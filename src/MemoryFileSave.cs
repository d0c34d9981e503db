/*
 * Writes a DataTable to a file as XML together with its schema and reads it back, so column names
 * and types survive between runs. Load replaces the caller's table only after a successful read,
 * and it deletes files that are empty or fail to parse.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;

public class MemoryFileSave
{

        public void Save(string SavePath, DataTable source)
        {

            // File.Create truncates any existing file, so a null source leaves an empty file,
            // which Load later deletes.
            FileStream file = File.Create(SavePath);

            if (source != null)
            {
                DataTable table = source;
                // WriteXml refuses an unnamed table, so a renamed copy is written and the caller's
                // table keeps its empty name.
                if (string.IsNullOrEmpty(table.TableName))
                {
                    table = source.Copy();
                    table.TableName = "Table";
                }
                table.WriteXml(file, XmlWriteMode.WriteSchema);
            }
            file.Close();

    }


    public void Load(string SavePath, ref DataTable target )
        {

            if (File.Exists(SavePath)) {
                FileStream file = null;
                try
                {

                    file = File.Open(SavePath, FileMode.Open);


                    if (file.Length > 0)
                    {
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Prohibit;
                        settings.XmlResolver = null;

                        DataTable table = new DataTable();
                        table.ReadXml(XmlReader.Create(file, settings));
                        target = table;

                        file.Close();

                    }
                    else
                    {
                        file.Close();
                        File.Delete(SavePath);
                    }
                }
                catch (Exception e1)
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                    File.Delete(SavePath);
                    throw;
                }
            }
            
     }     

}
