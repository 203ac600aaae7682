/*
 * Extends the prefab editor for a SplineNode with "Previous Node" and "Next Node" object fields
 * and a "Create Next" button. The setters keep links two-way: setting one side writes the matching
 * back-link on the other node, and clearing a side first unlinks the old neighbour. After a link
 * changes, Compute runs on the node whose next pointer changed. CreateNext spawns a copy ahead of
 * this node and links it through the same setter.
 */
using UnityEngine;
using UnityEngine.Events;
using LanvaTor.Entities;
using LanvaTor.Prefabs;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Managers;

namespace LanvaTor.Client.Builder
{
    public class pb_SplineNodeEditor : pb_PrefabEditor
    {
        private SplineNode _splineNode;

        private pb_TypeInspector previous_inspector;
        private pb_TypeInspector next_inspector;

        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _splineNode = target.GetComponent<SplineNode>();

            // The two fields are separate inspectors that share one type, each bound to its own
            // getter and setter below.
            previous_inspector = pb_InspectorResolver.GetInspector(typeof(Object), 1);
            next_inspector = pb_InspectorResolver.GetInspector(typeof(Object), 1);

            previous_inspector.Initialize("Previous Node", mTransform, 
                new MyCallbackReturnObject(GetPrevious), OnSetPrevious, null, null);
            next_inspector.Initialize("Next Node", mTransform,
                new MyCallbackReturnObject(GetNext), OnSetNext, null, null);
            CreateButton(CreateNext, "Create Next");
        }

        private object GetPrevious() => _splineNode.previous;
        private void OnSetPrevious(object value) 
        {
            // Any value that is not a GameObject, including null, takes the clearing branch.
            var node = value as GameObject;

            if (node != null)
            {
                _splineNode.previous = node.GetComponent<SplineNode>();

                // dont want an infinite loop
                if (_splineNode.previous && _splineNode.previous.next != _splineNode)
                {
                    // The back-link is set directly instead of through an editor setter, so the
                    // update does not bounce back.
                    _splineNode.previous.next = _splineNode;
                    // The previous node's next pointer changed, so that node is recomputed rather
                    // than this one.
                    _splineNode.previous.Compute();
                }
            }
            else
            {
                // The neighbour's forward pointer is dropped before this node forgets it, so the
                // neighbour does not keep pointing here.
                if (_splineNode.previous && _splineNode.previous.next != null)
                {
                    _splineNode.previous.next = null;
                    _splineNode.previous.Compute();
                }    

                _splineNode.previous = null;
            }
        }


        private object GetNext() => _splineNode.next;
        private void OnSetNext(object value) 
        {
            var node = value as GameObject;

            if (node != null)
            {
                // A GameObject without a SplineNode leaves next null, so the back-link step is
                // skipped.
                _splineNode.next = node.GetComponent<SplineNode>();

                // dont want an infinite loop
                if (_splineNode.next && _splineNode.next.previous != _splineNode)
                {
                    _splineNode.next.previous= _splineNode;
                }
            }
            else
            {
                if (_splineNode.next && _splineNode.next.previous != null)
                {
                    _splineNode.next.previous = null;
                }    

                _splineNode.next = null;
            }

            // This runs in every branch, because this node's own next pointer has changed.
            _splineNode.Compute();
        }

        void CreateNext()
        {
            // A node has at most one next node, so creating a second one is refused with an error.
            if (_splineNode.next == null)
            {
                // The copy goes into this node's interior with the same rotation, 0.5 × 10 = 5
                // units along the node's forward axis.
                var instance = MonoBehaviourSingleton<SceneManager>.Instance.Instantiate(_splineNode.gameObject,
                    _splineNode.GetChildIndex().interiorIndex,
                    _splineNode.mTransform.position + (_splineNode.mTransform.forward * .5f * 10), 
                    _splineNode.mTransform.rotation);

                var newNode = instance.GetComponent<SplineNode>();
                newNode.mTransform.localScale = _splineNode.mTransform.localScale;
                // Linking through OnSetNext sets both pointers and runs Compute on this node.
                OnSetNext(newNode.gameObject);
                    
                newNode.previous = _splineNode;

                // Selecting the new node lets the user keep extending the chain from it.
                pb_Selection.SetSelection(instance);
            }
            else
            {
                Debug.LogError("[BLDR] Next node already exists");
            }
        }
    }
}
