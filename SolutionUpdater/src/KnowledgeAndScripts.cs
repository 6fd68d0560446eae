/*
 * Loads a knowledge graph on demand and lists the scripts it references. Knowledge reads
 * KnowledgeFile directly. If that file is absent, it verifies and expands CabFile to produce it,
 * then loads and deletes the extracted file. Version and GetScriptList both go through Knowledge.
 * Load failures are swallowed, leaving Knowledge null so the next access tries again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solution.InferenceEngineCore.Graphs;
using Solution.ServiceCore.Helpers;
using VDS.RDF;

namespace Solution.Updater
{
    public class KnowledgeAndScripts
    {
        private SolutionsGraph _knowledge = null;
        private int? _version = null;

        public int Version
        {
            get
            {
                try
                {
                    // The version is cached once read; while no graph is available or GetVersion
                    // throws, the property returns 0 and retries on the next access.
                    if ((Knowledge != null) && (!_version.HasValue))
                    {
                        _version = Knowledge.GetVersion();
                    }
                }
                catch { }

                return _version.GetValueOrDefault(0);
            }
        }

        public SolutionsGraph Knowledge
        {
            get
            {
                try
                {
                    // A failed load leaves the field null, so each access retries it.
                    if (_knowledge == null)
                    {
                        _knowledge = LoadGraph();
                    }
                }
                catch { }

                return _knowledge;
            }
        }

        public string KnowledgeFile { get; set; }

        public string KnowledgeFolder { get; set; }

        public string ScriptsDirectory { get; set; }

        public string CabDirectory { get; set; }

        public string CabFile { get; set; }

        public List<ScriptDownloadData> GetScriptList()
        {
            if (Knowledge != null)
            {
                // Each triple with predicate sc:ActionUri links a subject to a script file name.
                IEnumerable<Triple> scriptTriples = Knowledge.GetTriplesWithPredicate(Knowledge.CreateUriNode("sc:ActionUri")).ToList();
                // Pairs each ActionUri triple with its subject's rdf:type triples and keeps
                // subjects typed as a script definition, making one entry per pair. Distinct with
                // ScriptDownloadDataComparer then keeps one entry per Filename.
                List<ScriptDownloadData> scriptList = scriptTriples //For each script (triple with the script uri as the subject) 
                    .SelectMany(scriptTriple => Knowledge.GetTriplesWithSubjectPredicate(scriptTriple.Subject, Knowledge.RdfTypeNode), (scriptTriple, subjectTriple) => new { ScriptTriple = scriptTriple, SubjectTriple = subjectTriple }) //Find the subject of that script 
                    .Where(anon => string.Equals(anon.SubjectTriple.Object.ToString(), "http://Terra/Definitions/Script", StringComparison.OrdinalIgnoreCase)) //Verify the subject is a script.
                    .Select(anon => new ScriptDownloadData() { Version = GetDefVersion(anon.SubjectTriple.Subject), Filename = anon.ScriptTriple.Object.ToString(), Id = anon.SubjectTriple.Subject.ToString(), ScriptType = ScriptType.Definition })
                    .Distinct(new ScriptDownloadDataComparer()).ToList();//Return the script filename.

                return scriptList;
            }

            // Null, rather than an empty list, means no graph could be loaded.
            return null;
        }

        private int GetDefVersion(INode definition)
        {
            return Knowledge.GetProblemSetVersion(definition);
        }

        private SolutionsGraph LoadGraph()
        {
            SolutionsGraph result = null;

            try
            {
                if (File.Exists(KnowledgeFile))
                {
                    result = new SolutionsGraph();
                    result.LoadFromTurtleString(CryptFileHelper.ReadFile(KnowledgeFile));
                }
                else if (File.Exists(CabFile))
                {
                    // Only a cab that passes signature verification is expanded.
                    if (new UpdateConfigMgr().VarifySignature(CabFile))
                    {
                        BaseFileHelper.DeleteFile(KnowledgeFile);

                        // expand -r extracts the cab into CabDirectory; KnowledgeFile must point
                        // where the extraction puts it, or the check below finds nothing.
                        var commandLine = String.Format(@"-r ""{0}"" ""{1}""", CabFile, CabDirectory);
                        ExtractPackageHelper.ExtractPackage(@"expand", commandLine, CabDirectory, true);

                        if (File.Exists(KnowledgeFile))
                        {
                            result = new SolutionsGraph();
                            result.LoadFromTurtleString(CryptFileHelper.ReadFile(KnowledgeFile));
                        }

                        // The extracted file is removed after loading, so a later load expands the
                        // cab again.
                        BaseFileHelper.DeleteFile(KnowledgeFile);
                    }
                }
            }
            catch { }

            return result;
        }
    }
}
