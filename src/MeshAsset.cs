/*
 * Keeps one mesh object under a parent transform and loads it by name from an asset bundle.
 * loadMesh drops the current object, shows a loading placeholder while the bundle is still
 * missing, asks for the bundle to load, then requests the asset with loadMeshFromBundle as the
 * handler. That handler accepts only a result whose name matches the latest request. It then
 * replaces the placeholder, resets the transform and runs the waiting callbacks once.
 */
using UnityEngine;
using Synodex;

public class MeshAsset 
{
    private GameObject mesh;
    private string meshName;
    private Transform parent;
    private Callback loadedCallback;
    private bool centerHullEnabled;

	void Start () 
    {
	}

    public void loadMesh(string meshName, int bundleID, Transform parent, Callback callback = null)
    {
        // Asking again for the current name does nothing, and the callback passed in is not
        // registered.
        if (this.meshName == meshName)
        {
            return;
        }

        clearMesh();

        this.meshName = meshName;
        this.parent = parent;

        // With a bundle id of zero or less, the old mesh is still cleared and the name stored, but
        // nothing is loaded and no callback is kept.
        if (bundleID > 0)
        {
            if (!Managers.Assets.isBundleLoaded(bundleID))
            {
                mesh = GameObject.Instantiate(Resources.Load<GameObject>("UI/loading"));
                resetTransform();
                Managers.Assets.loadBundle(bundleID);
            }

            if(callback != null)
            {
                loadedCallback += callback;
            }
            Managers.Assets.loadAsset<Transform>(meshName, bundleID, loadMeshFromBundle);
        }
    }

    private void resetTransform()
    {
        mesh.transform.parent = parent;
        mesh.transform.localScale = Vector3.one;
        mesh.transform.localPosition = Vector3.zero;
        mesh.transform.localRotation = Quaternion.identity;

        if (centerHullEnabled)
        {
            centerHull();
        }
    }

    /// <summary>
    /// Takes effect at the next transform reset, which happens when a placeholder or a loaded mesh
    /// is placed.
    /// </summary>
    public void setCenterHull(bool enabled)
    {
        centerHullEnabled = enabled;
    }

    private void centerHull()
    {
        Transform t = findChild("hull");
        if(t != null)
        {
            // Only a hull child more than 2 units up moves the mesh: a hull at y 3 shifts the
            // whole mesh down 3 along its own y axis.
            if (t.localPosition.y > 2)
            {
                mesh.transform.Translate(0, -t.localPosition.y, 0);
            }
        }
    }

    private Transform findChild(string name)
    {
        if (mesh == null)
        {
            return null;
        }

        Transform[] transforms = mesh.transform.GetComponentsInChildren<Transform>();

        foreach (Transform t in transforms)
        {
            if (t.gameObject.name == name)
            {
                return t;
            }
        }

        return null;
    }

    public void loadMeshFromBundle(string assetName, Transform asset)
    {
        if (assetName == meshName)
        {
            if (mesh != null)
            {
                GameObject.DestroyImmediate(mesh);
            }

            mesh = asset.gameObject;

            resetTransform();

            if (loadedCallback != null)
            {
                loadedCallback();
                loadedCallback = null;
            }
        }
    }

    public GameObject getGameObject()
    {
        if (mesh != null)
        {
            return mesh.gameObject;
        }
        return null;
    }

    public void clearMesh()
    {
        if (mesh != null)
        {
            GameObject.Destroy(mesh.gameObject);
            mesh = null;
        }
        // The name is reset even while its load is pending, so a late result is ignored.
        meshName = null;
    }
}
