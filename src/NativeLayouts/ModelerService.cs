using System;
using System.Collections.Generic;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Core;
using RobotStudio.API.Internal;

namespace RobotStudio.Services.Geometry
{
    public partial class ModelerService
    {
        private enum BooleanOperationType
        {
            Intersect,
            Join,
            Cut
        }

        /// <summary>
        /// The kernel combines copies of the two bodies, so both stay as they are. Each result body,
        /// or each connected piece of it when separate bodies are asked for, is added to the part and
        /// wrapped for the instance. A kernel failure throws, unless silent: then the list is empty.
        /// </summary>
        private unsafe List<Body> BooleanOperations_Internal(BooleanOperationType type, GeoPart pPart, GraphicComponent pInstance,
                                                             Body pBody1, Body pBody2, bool bSeparateBodies, bool silent)
        {
            BoolType kernelType = type == BooleanOperationType.Join ? BoolType.Union
                                : type == BooleanOperationType.Intersect ? BoolType.Intersection : BoolType.Subtraction;
            List<Body> bodies = new List<Body>();
            BODY* combined = null;
            int result = Kernel.Boolean(kernelType, GetBodyFromICmBody(pBody1), GetBodyFromICmBody(pBody2), &combined);
            if (result != 0)
            {
                if (!silent)
                {
                    throw new GeoException((uint)result);
                }
                return bodies;
            }
            if (!bSeparateBodies)
            {
                bodies.Add(Module1.GetNewBody(combined, pPart, pInstance));
                return bodies;
            }
            ENTITY_LIST* pieces = Kernel.Separate(combined);
            Module1.InitEntityIteration(pieces);
            for (ENTITY* piece = Module1.NextEntity(pieces); piece != null; piece = Module1.NextEntity(pieces))
            {
                bodies.Add(Module1.GetNewBody((BODY*)piece, pPart, pInstance));
            }
            Kernel.DeleteList(pieces);
            return bodies;
        }

        /// <summary>
        /// Removes the material from the entity and from every entity below it.
        /// </summary>
        private static unsafe void RemoveEntityMaterialRecursive(ENTITY* entity)
        {
            Kernel.RemoveMaterial(entity);
            ENTITY_LIST* children = Kernel.Children(entity);
            Module1.InitEntityIteration(children);
            for (ENTITY* child = Module1.NextEntity(children); child != null; child = Module1.NextEntity(children))
            {
                RemoveEntityMaterialRecursive(child);
            }
            Kernel.DeleteList(children);
        }

        private static unsafe void MoveBody(Body pBody, Matrix4 matrix)
        {
            double* values = stackalloc double[16];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    values[row * 4 + column] = matrix[row, column];
                }
            }
            Kernel.ApplyTransform(GetBodyFromICmBody(pBody), values);
        }

        /// <summary>
        /// Bakes the body's transform into its geometry; negative where it cannot be baked.
        /// </summary>
        private static unsafe int FixTransform(BODY* body)
        {
            return Kernel.FixTransform(body);
        }

        /// <summary>
        /// A wire body along the face's iso-parameter line: across the u range at v = param, or
        /// across the v range at u = param.
        /// </summary>
        private unsafe Body CreateParamCurve(GeoPart pPart, GraphicComponent pInstance, Face pFace, bool u, double param)
        {
            BODY* curve = null;
            int result = Kernel.MakeParamCurve(GetFaceFromICmFace(pFace), u ? 1 : 0, param, &curve);
            if (result != 0)
            {
                throw new GeoException((uint)result);
            }
            return Module1.GetNewBody(curve, pPart, pInstance);
        }

        /// <summary>
        /// Turns the face over. Unless silent, the reversal is recorded so that undo and redo run it
        /// again.
        /// </summary>
        public virtual unsafe void ReverseFace(Face face, bool silent)
        {
            Kernel.ReverseFace(GetFaceFromICmFace(face));
            if (!silent)
            {
                UndoRecorder.Record(new ReverseDirectionBackup(face));
            }
        }

        public virtual unsafe void ReverseWire(Wire wire, bool silent)
        {
            Kernel.ReverseWire(GetWireFromICmWire(wire));
            if (!silent)
            {
                UndoRecorder.Record(new ReverseDirectionBackup(wire));
            }
        }
    }
}
