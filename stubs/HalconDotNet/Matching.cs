// Stand-in for HALCON (HalconDotNet), which cannot be had here: shape, NCC and deformable matching, MLP pixel classifier and OCR.
// Model files (.shm, .ncm, .dfm) are ordinary 8-bit BMP images of the template; a match's row and
// column refer to the template's centre ((h-1)/2, (w-1)/2). All three model kinds are searched by
// normalised cross-correlation (Matching.Search.cs); the classifiers read the text formats of
// Matching.Classify.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>A shape model: here a grey template searched by NCC (polarity counts).</summary>
    public class HShapeModel : IDisposable
    {
        internal MatchTemplate Template;

        public HShapeModel() { }

        /// <summary>Releases the template; the handle can be read again.</summary>
        public void Dispose() { Template = null; }

        /// <summary>Reads a model file (8-bit BMP of the template); throws if missing or unreadable.</summary>
        public void ReadShapeModel(string fileName) { Template = MatchTemplate.Read(fileName); }

        /// <summary>Same as Dispose.</summary>
        public void ClearShapeModel() { Dispose(); }

        /// <summary>The template's edges relative to the origin (see MatchTemplate.Edges); level 1 = full size.</summary>
        public HXLDCont GetShapeModelContours(HTuple level)
        {
            var t = Template ?? throw new InvalidOperationException("HALCON stand-in: shape model not read");
            int l = (int)NccMatcher.First(level, "Level");
            if (l < 1) throw new ArgumentException("HALCON stand-in: pyramid level must be at least 1");
            return HXLDCont.Of(t.Edges(1.0 / (1 << Math.Min(l - 1, 30))));
        }

        /// <summary>Accepts 'min_contrast' or 'timeout' (the NCC search does not use them).</summary>
        public void SetShapeModelParam(string genParamName, HTuple genParamValue)
        {
            if (genParamName != "min_contrast" && genParamName != "timeout")
                throw new ArgumentException("HALCON stand-in: shape model parameter not supported: " + genParamName);
            NccMatcher.First(genParamValue, genParamName);
        }
    }

    /// <summary>An NCC model: a grey template.</summary>
    public class HNCCModel : IDisposable
    {
        internal MatchTemplate Template;

        public HNCCModel() { }

        /// <summary>Releases the template.</summary>
        public void Dispose() { Template = null; }

        /// <summary>Reads a model file (8-bit BMP of the template); throws if missing or unreadable.</summary>
        public void ReadNccModel(string fileName) { Template = MatchTemplate.Read(fileName); }
    }

    /// <summary>A deformable model: a grey template; the search is the rigid NCC match.</summary>
    public class HDeformableModel : IDisposable
    {
        internal MatchTemplate Template;

        public HDeformableModel() { }

        /// <summary>Releases the template.</summary>
        public void Dispose() { Template = null; }

        /// <summary>Reads a model file (8-bit BMP of the template); throws if missing or unreadable.</summary>
        public void ReadDeformableModel(string fileName) { Template = MatchTemplate.Read(fileName); }
    }

    /// <summary>A pixel classifier: class mean values per channel (file format in ClassMeans).</summary>
    public class HClassMlp : IDisposable
    {
        internal ClassMeans Model;

        public HClassMlp() { }

        /// <summary>Releases the classifier.</summary>
        public void Dispose() { Model = null; }

        /// <summary>Reads a .gmc file; throws if missing or malformed.</summary>
        public void ReadClassMlp(string fileName) { Model = ClassMeans.Read(fileName); }
    }

    /// <summary>An OCR classifier: labelled character templates (file format in OcrFont).</summary>
    public class HOCRMlp : IDisposable
    {
        internal OcrFont Font;

        public HOCRMlp() { }

        /// <summary>Releases the classifier.</summary>
        public void Dispose() { Font = null; }

        /// <summary>Reads an .omc file; throws if missing or malformed.</summary>
        public void ReadOcrClassMlp(string fileName) { Font = OcrFont.Read(fileName); }
    }

    public partial class HImage
    {
        /// <summary>
        /// One region per class (class order): the domain pixels whose channel values are nearest the
        /// class mean, without those whose confidence (see ClassMeans.Classify) is below rejectionThreshold.
        /// </summary>
        public HRegion ClassifyImageClassMlp(HClassMlp MLPHandle, HTuple rejectionThreshold)
        {
            var model = MLPHandle?.Model ?? throw new InvalidOperationException("HALCON stand-in: MLP classifier not read");
            var regions = model.Classify(NccMatcher.FirstImage(this), NccMatcher.First(rejectionThreshold, "RejectionThreshold"));
            return new HRegion { Items = regions.Cast<object>().ToList() };
        }

        /// <summary>
        /// The rigid NCC match of the deformable model (scales fixed at 1). Per match: the image under the
        /// template (returned, template size), a 2-channel real vector field holding the image row and
        /// column of every template pixel, and the template outline moved to the match. No match: empty
        /// objects and tuples.
        /// </summary>
        public HImage FindLocalDeformableModel(out HImage vectorField, out HXLDCont deformedContour, HDeformableModel modelID, HTuple angleStart, HTuple angleExtent, HTuple scaleRMin, HTuple scaleRMax, HTuple scaleCMin, HTuple scaleCMax, HTuple minScore, HTuple numMatches, HTuple maxOverlap, HTuple numLevels, HTuple greediness, string resultType, HTuple genParamName, HTuple genParamValue, out HTuple score, out HTuple row, out HTuple column)
        {
            if (resultType != "deformed_contours" && resultType != "image_rectified" && resultType != "vector_field")
                throw new ArgumentException("HALCON stand-in: deformable result type not supported: " + resultType);
            if (genParamName != null && genParamName.Length > 0)
                throw new ArgumentException("HALCON stand-in: deformable search parameters not supported: " + genParamName);
            var p = NccMatcher.Params(angleStart, angleExtent, minScore, numMatches, maxOverlap, "least_squares", numLevels);
            var img = NccMatcher.FirstImage(this);
            var tpl = modelID?.Template;
            var found = NccMatcher.Find(img, new[] { tpl }, p);
            var rect = new HImage { Items = new List<object>() };
            vectorField = new HImage { Items = new List<object>() };
            deformedContour = new HXLDCont { Items = new List<object>() };
            foreach (var m in found)
            {
                rect.Items.Add(NccMatcher.Rectify(img, tpl, m.Row, m.Col, m.Angle, out var field));
                vectorField.Items.Add(field);
                deformedContour.Items.Add(tpl.OutlineAt(m.Row, m.Col, m.Angle));
            }
            score = HTuple.FromD(found.Select(m => m.Score));
            row = HTuple.FromD(found.Select(m => m.Row));
            column = HTuple.FromD(found.Select(m => m.Col));
            return rect;
        }

        /// <summary>NCC search of one model (see NccMatcher.Find).</summary>
        public void FindNccModel(HNCCModel modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, string subPixel, HTuple numLevels, out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            var p = NccMatcher.Params(angleStart, angleExtent, minScore, numMatches, maxOverlap, subPixel, numLevels);
            var found = NccMatcher.Find(NccMatcher.FirstImage(this), new[] { modelID?.Template }, p);
            Matching.Split(found, out row, out column, out angle, out score, out _);
        }

        /// <summary>Search of one shape model by NCC (see NccMatcher.Find); greediness is not used.</summary>
        public void FindShapeModel(HShapeModel modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, string subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            var p = NccMatcher.Params(angleStart, angleExtent, minScore, numMatches, maxOverlap, subPixel, numLevels);
            var found = NccMatcher.Find(NccMatcher.FirstImage(this), new[] { modelID?.Template }, p);
            Matching.Split(found, out row, out column, out angle, out score, out _);
        }

        /// <summary>Search of several shape models at once; model = index into modelIDs per match.</summary>
        public void FindShapeModels(HShapeModel[] modelIDs, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, string subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out HTuple model)
        {
            var p = NccMatcher.Params(angleStart, angleExtent, minScore, numMatches, maxOverlap, subPixel, numLevels);
            var tpls = (modelIDs ?? new HShapeModel[0]).Select(m => m?.Template).ToArray();
            var found = NccMatcher.Find(NccMatcher.FirstImage(this), tpls, p);
            Matching.Split(found, out row, out column, out angle, out score, out model);
        }
    }

    public partial class HRegion
    {
        /// <summary>
        /// Reads one character per region (see OcrFont): label per region and confidence 0..1.
        /// A classifier never read throws.
        /// </summary>
        public HTuple DoOcrMultiClassMlp(HImage image, HOCRMlp ocrHandle, out HTuple confidence)
        {
            var regions = Objs<Region>().ToList();
            image.Req();
            var font = ocrHandle?.Font ?? throw new InvalidOperationException("HALCON stand-in: OCR classifier not read");
            var labels = new List<string>();
            var conf = new List<double>();
            foreach (var r in regions)
            {
                labels.Add(font.Classify(r, out double c));
                conf.Add(c);
            }
            confidence = HTuple.FromD(conf);
            return HTuple.FromS(labels);
        }
    }

    public static partial class HOperatorSet
    {
        /// <summary>NCC search of every NCC handle in modelID, results merged best first.</summary>
        public static void FindNccModel(HObject image, HTuple modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            FindNccModels(image, modelID, angleStart, angleExtent, minScore, numMatches, maxOverlap, subPixel, numLevels, out row, out column, out angle, out score, out _);
        }

        /// <summary>NCC search of several models at once; model = index into modelIDs per match.</summary>
        public static void FindNccModels(HObject image, HTuple modelIDs, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out HTuple model)
        {
            string sp = subPixel != null && subPixel.Length == 1 && subPixel.V[0] is string s ? s
                : throw new ArgumentException("HALCON stand-in: SubPixel must be one string");
            var p = NccMatcher.Params(angleStart, angleExtent, minScore, numMatches, maxOverlap, sp, numLevels);
            var tpls = new List<MatchTemplate>();
            if (modelIDs != null)
                foreach (var h in modelIDs.V)
                    tpls.Add(h is HNCCModel m ? m.Template : throw new ArgumentException("HALCON stand-in: not an NCC model handle"));
            var found = NccMatcher.Find(NccMatcher.FirstImage(image), tpls, p);
            Matching.Split(found, out row, out column, out angle, out score, out model);
        }

        /// <summary>Reads an NCC model file; the handle is returned as the one element of modelID.</summary>
        public static void ReadNccModel(HTuple fileName, out HTuple modelID)
        {
            if (fileName == null || fileName.Length != 1 || !(fileName.V[0] is string f))
                throw new ArgumentException("HALCON stand-in: FileName must be one string");
            var m = new HNCCModel();
            m.ReadNccModel(f);
            modelID = HTuple.FromH(new object[] { m });
        }
    }

    /// <summary>Helpers shared by the matching operators.</summary>
    internal static class Matching
    {
        /// <summary>Result tuples of a search, in the order found (best first).</summary>
        public static void Split(List<MatchResult> found, out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out HTuple model)
        {
            row = HTuple.FromD(found.Select(m => m.Row));
            column = HTuple.FromD(found.Select(m => m.Col));
            angle = HTuple.FromD(found.Select(m => m.Angle));
            score = HTuple.FromD(found.Select(m => m.Score));
            model = HTuple.FromI(found.Select(m => m.Model));
        }
    }
}
